using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Indicadores.Models.Indicador;

namespace Indicadores.Models.Sistema
{
    /// <summary>
    /// Checks credentials against the directory and looks up accounts; one instance keeps state,
    /// since a successful login replaces _path.
    /// </summary>
    public class ActiveDirectoryValidator
    {
        private string _path = System.Configuration.ConfigurationManager.AppSettings["ADPath"];
        private string _filterAttribute;
        private string _domainName = System.Configuration.ConfigurationManager.AppSettings["ADDomain"];
        private static readonly object DirectoryLock = new object();
        public bool IsAuthenticated(string userName, string password)
        {
            string domainAndUsername = _domainName + @"\" + userName;
            // The bind with these credentials happens lazily, when RefreshCache is called below.
            DirectoryEntry entry = new DirectoryEntry(_path, domainAndUsername, password);
            DirectorySearcher search = new DirectorySearcher(entry);
            // One bind and search at a time: concurrent sign-ins wait for each other here instead of
            // talking to the directory side by side.
            Monitor.Enter(DirectoryLock);
            try
            {
                // Bind with the entry's credentials to force authentication.
                entry.RefreshCache();
                // Escaped so that *, parentheses, backslash or NUL in the name cannot change the
                // filter.
                search.Filter = "(SAMAccountName=" + EscapeLdap(userName) + ")";
                search.PropertiesToLoad.Add("cn");
                SearchResult result = search.FindOne();
                if (null == result)
                {
                    return false;
                }
                else
                {
                    // Later GetADUser calls on this instance search from the found user's entry,
                    // not the server root.
                    _path = result.Path;
                    _filterAttribute = (String)result.Properties["cn"][0];
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                Monitor.Exit(DirectoryLock);
                // Closes the connections now: Mono's LDAP client crashes the process when its
                // finalizer has to close them.
                Close(search);
                Close(entry);
            }
            return true;
        }

        /// <summary>
        /// Searches by full display name when both name parts are given, otherwise by account name;
        /// with neither set it returns an empty list.
        /// </summary>
        public List<ADClass> GetADUser(ADClass AD)
        {
            List<ADClass> list = new List<ADClass>();
            DirectoryEntry entry = new DirectoryEntry(_path);
            DirectorySearcher search = new DirectorySearcher(entry);
            try
            {
                SearchResultCollection results = null;
                if(AD.givenName != null && AD.sn != null)
                {
                    search.Filter = "(displayname=" + EscapeLdap(AD.givenName) + " " + EscapeLdap(AD.sn) + ")";
                    results = search.FindAll();
                }
                else if(AD.sAMAccountName != null)
                {
                    search.Filter = "(samaccountname=" + EscapeLdap(AD.sAMAccountName) + ")";
                    results = search.FindAll();
                }
                // These are added after FindAll has already run, so they do not limit the
                // properties the searches above returned.
                search.PropertiesToLoad.Add("samaccountname");
                search.PropertiesToLoad.Add("givenname");
                search.PropertiesToLoad.Add("sn");
                search.PropertiesToLoad.Add("displayname");
                search.PropertiesToLoad.Add("physicaldeliveryofficename");
                search.PropertiesToLoad.Add("distinguishedname");
                search.PropertiesToLoad.Add("userprincipalname");
                search.PropertiesToLoad.Add("mail");
                if (results!=null)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        SearchResult result = results[i];
                        // Accounts missing any of these attributes are skipped rather than partly
                        // filled in.
                        if (result.Properties.Contains("samaccountname") && result.Properties.Contains("givenname")
                            && result.Properties.Contains("sn") && result.Properties.Contains("displayname")
                            && result.Properties.Contains("physicaldeliveryofficename") && result.Properties.Contains("distinguishedname")
                            && result.Properties.Contains("userprincipalname") && result.Properties.Contains("mail"))
                        {
                            ADClass ad = new ADClass();
                            ad.givenName = (String)result.Properties["givenname"][0];
                            ad.sn = (String)result.Properties["sn"][0];
                            ad.displayName = (String)result.Properties["displayname"][0];
                            ad.physicalDeliveryOfficeName = (String)result.Properties["physicaldeliveryofficename"][0];
                            ad.sAMAccountName = (String)result.Properties["samaccountname"][0];
                            ad.distinguishedName = (String)result.Properties["distinguishedname"][0];
                            ad.userPrincipalName = (String)result.Properties["userprincipalname"][0];
                            ad.mail = (String)result.Properties["mail"][0];
                            // department reuses the office attribute; no separate department
                            // attribute is read.
                            ad.department = (String)result.Properties["physicaldeliveryofficename"][0];
                            list.Add(ad);
                        }
                    }
                    results.Dispose();
                }               
                return list;
            }
            catch (Exception ex)
            {
                return list;
            }
            finally
            {
                // Like IsAuthenticated, closes the searcher's and the entry's connections now.
                Close(search);
                Close(entry);
            }
        }

        /// <summary>
        /// Disposes a directory object. Mono's LDAP client closes a connection's socket and then
        /// aborts its reader thread; an abort that lands while that thread handles the closed
        /// socket crashes the runtime. Shutting the socket down first lets the reader end by
        /// itself, and a connection without a reader closes without an abort. Where these private
        /// fields don't exist, only Dispose runs. Mono's disconnect also throws
        /// NullReferenceException when its reader thread ends at the same moment; the connection is
        /// closed by then.
        /// </summary>
        private static void Close(IDisposable directoryObject)
        {
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            object ldap = directoryObject.GetType().GetField("_conn", Private)?.GetValue(directoryObject);
            object connection = ldap?.GetType().GetField("conn", Private)?.GetValue(ldap);
            var reader = connection?.GetType().GetField("reader", Private)?.GetValue(connection) as Thread;
            var socket = connection?.GetType().GetField("socket", Private)?.GetValue(connection) as TcpClient;
            try
            {
                if (reader != null && socket != null)
                {
                    socket.Client.Shutdown(SocketShutdown.Both);
                    reader.Join(5000);
                }
                directoryObject.Dispose();
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Escapes the filter metacharacters of RFC 4515 as backslash plus two hex digits; null
        /// passes through as null.
        /// </summary>
        private static string EscapeLdap(string value)
        {
            if (value == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }
    }
}
