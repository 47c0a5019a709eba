/*
 * License users response with a validation flag and a list of user names. The PascalCase
 * properties expose the same public fields, so NomeDeUsuarios returns the same list instance.
 */
using System.Collections.Generic;

namespace LicenseControlLib.ApiRequests.Models
{
    public class RetornoDosUsuariosDaLicenca : RetornoDaLicenca
    {
        public bool valida_usuarios;
        public List<string> usuarios;

        public List<string> NomeDeUsuarios
        {
            get => usuarios;
            set => usuarios = value;
        }

        public bool ValidaUsuarios
        {
            get => valida_usuarios;
            set => valida_usuarios = value;
        }
    }
}
