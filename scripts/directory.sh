#!/bin/bash
# Directory for the app's login: Samba as an AD domain controller, LDAP only, on 127.0.0.1:389.
#   scripts/directory.sh        provision if needed, create the users if missing, start if not listening
#   scripts/directory.sh stop   stop the samba this script started
# Needs root and the Debian packages samba-ad-dc samba-ad-provision.
# App settings: LDAP path LDAP://127.0.0.1/DC=indicadores,DC=test, domain INDICADORES.
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/run"
PIDFILE="$RUN/samba.pid"
DOMAIN=INDICADORES
BASEDN=DC=indicadores,DC=test
SAM=/var/lib/samba/private/sam.ldb
mkdir -p "$RUN"

listening() { (exec 3<>/dev/tcp/127.0.0.1/389) 2>/dev/null; }
ours() { [ -f "$PIDFILE" ] && [ "$(cat "/proc/$(cat "$PIDFILE")/comm" 2>/dev/null)" = samba ]; }

if [ "${1:-}" = stop ]; then
    if ours; then
        kill "$(cat "$PIDFILE")"
        for _ in $(seq 30); do ours || break; sleep 1; done
    fi
    rm -f "$PIDFILE"
    exit 0
fi

# 1. Provision once.
if [ ! -f "$SAM" ]; then
    rm -f /etc/samba/smb.conf
    rm -rf /var/lib/samba/private/* /var/lib/samba/sysvol
    samba-tool domain provision --realm=INDICADORES.TEST --domain="$DOMAIN" --server-role=dc \
        --dns-backend=NONE --adminpass="${SAMBA_ADMINPASS:-Admin.Indicadores2026}" \
        >"$RUN/provision.log" 2>&1
    # Plain simple binds without TLS, as the app does them.
    sed -i '/^\[global\]/a\	ldap server require strong auth = no' /etc/samba/smb.conf
    # Test passwords: no complexity, length, history or age rules.
    samba-tool domain passwordsettings set -H "$SAM" --complexity=off --min-pwd-length=0 \
        --history-length=0 --min-pwd-age=0 --max-pwd-age=0 >/dev/null
fi
# Anonymous operations refused, as in a default AD: a directory that an earlier version of this
# script provisioned allowed anonymous reads, which let a bind with an empty password through.
if samba-tool forest directory_service show -H "$SAM" | grep -q '^dsheuristics: 0000002$'; then
    samba-tool forest directory_service dsheuristics 0000000 -H "$SAM" >/dev/null
    /usr/bin/python3 - "$SAM" "$BASEDN" <<'EOF'
import sys
from samba.samdb import SamDB
from samba.sd_utils import SDUtils
from samba.auth import system_session
from samba.param import LoadParm
from samba.dcerpc import security
lp = LoadParm(); lp.load_default()
sd_utils = SDUtils(SamDB(url=sys.argv[1], session_info=system_session(), lp=lp))
sd = sd_utils.read_sd_on_dn(sys.argv[2])
sd.dacl_del_ace(security.descriptor.from_sddl("D:(A;CI;RPLCLORC;;;AN)", sd_utils.domain_sid).dacl.aces[0])
sd_utils.modify_sd_on_dn(sys.argv[2], sd)
EOF
fi

# 2. Users: name password given-name surname mail office.
add_user() {
    samba-tool user show "$1" -H "$SAM" >/dev/null 2>&1 && return
    local tmp="${1//@/.}"
    samba-tool user create "$tmp" "$2" -H "$SAM" --given-name="$3" --surname="$4" \
        --mail-address="$5" --physical-delivery-office="$6" >/dev/null
    if [ "$tmp" != "$1" ]; then
        # A name with '@': `user create` refuses it (its default UPN name@realm is no valid Kerberos
        # principal), so rename afterwards. Samba reads a simple-bind name that contains '@' as a
        # UPN in Kerberos syntax, where '\' escapes the next character: the app's bind name
        # INDICADORES\usuario@correo.example is looked up as UPN INDICADORESusuario@correo.example.
        /usr/bin/python3 - "$SAM" "$tmp" "$1" "$DOMAIN$1" <<'EOF'
import sys, ldb
from samba.samdb import SamDB
from samba.auth import system_session
from samba.param import LoadParm
lp = LoadParm(); lp.load_default()
db = SamDB(url=sys.argv[1], session_info=system_session(), lp=lp)
dn = db.search(base=db.domain_dn(), expression="(sAMAccountName=%s)" % ldb.binary_encode(sys.argv[2]))[0].dn
m = ldb.Message(dn)
m["sAMAccountName"] = ldb.MessageElement(sys.argv[3], ldb.FLAG_MOD_REPLACE, "sAMAccountName")
m["userPrincipalName"] = ldb.MessageElement(sys.argv[4], ldb.FLAG_MOD_REPLACE, "userPrincipalName")
db.modify(m)
EOF
        samba-tool user setpassword "$1" --newpassword="$2" -H "$SAM" >/dev/null
    fi
    samba-tool user setexpiry "$1" --noexpiry -H "$SAM" >/dev/null
}
add_user 'usuario@correo.example' 'YOUR_PASSWORD' Usuario Ejemplo usuario@correo.example Sistemas
add_user capturista 'Captura.2026' Capturista Uno capturista@correo.example Captura

# 3. Start if nothing listens on 389.
listening && exit 0
samba -F --no-process-group -M single --option="server services = ldap" --debug-stdout \
    >"$RUN/samba.log" 2>&1 &
echo $! >"$PIDFILE"
for _ in $(seq 60); do
    listening && exit 0
    ours || { echo "samba exited; see $RUN/samba.log" >&2; exit 1; }
    sleep 1
done
echo "samba not listening on 127.0.0.1:389 after 60 s; see $RUN/samba.log" >&2
exit 1
