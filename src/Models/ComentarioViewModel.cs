/*
 * Holds plain view models: Error carries text, an id, a description and an int Existe,
 * FactorViewModel holds one Purpose string, and SetPasswordViewModel's attributes make MVC
 * validation require a new password of 6 to 100 characters and a matching confirmation.
 */
namespace Indicadores.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public class Error
    {
        public string comentario { set; get; }
        public string error { set; get; }
        public int IdError { set; get; }
        public string Desc { set; get; }
        public int Existe { set; get; }

        public string msj { set; get; }
    }

 

    public class FactorViewModel
    {
        public string Purpose { get; set; }
    }
    public class SetPasswordViewModel
    {
        /// <summary>
        /// In the message {0} becomes the display name and {2} the minimum, e.g. "Contraseña nueva
        /// debe tener al menos 6 caracteres de longitud."
        /// </summary>
        [Required]
        [StringLength(100, ErrorMessage = "{0} debe tener al menos {2} caracteres de longitud.", MinimumLength = 6)]
        [DataType(DataType.Password)]
        [Display(Name = "Contraseña nueva")]
        public string NewPassword { get; set; }

        [DataType(DataType.Password)]
        [Display(Name = "Confirme la contraseña nueva")]
        [Compare("NewPassword", ErrorMessage = "La contraseña nueva y la contraseña de confirmación no coinciden.")]
        public string ConfirmPassword { get; set; }
    }
}
