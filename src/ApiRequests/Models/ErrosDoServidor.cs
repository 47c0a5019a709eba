/*
 * Server error codes, each carrying its Portuguese meaning in a Description attribute that can be
 * read through reflection to show the text for a code.
 */
using System.ComponentModel;

namespace LicenseControlLib.ApiRequests.Models
{
    public enum ErrosDoServidor
    {
        [Description("Licença não encontrada")]
        L001,
        [Description("Sistema não encontrado")]
        L002,
        [Description("Sistema não encontrado para Licença")]
        L003,
        [Description("Pedido não encontrado")]
        L004,
        [Description("Parceiro não encontrado")]
        L005,
        [Description("Parceiro nem pedido encontrado para licença")]
        L006,
        [Description("Licença expirada")]
        L007,
        [Description("Sistema Bloqueado ou Inativo")]
        L008,
        [Description("Pedido cancelado")]
        L009,
        [Description("Pedido bloqueado")]
        L010,
        [Description("Pedido é rascunho")]
        L011,
        [Description("Usuarios excedem quantidade contratada")]
        L012,
        [Description("CNPJ's não contratados presentes no SAP")]
        L013,
        [Description("Produto da licenca não encontrado no pedido")]
        L014,
        [Description("Produto da licenca cancelado no pedido")]
        L015,
        [Description("Produto da licenca bloqueado no pedido")]
        L016,
        /// <summary>
        /// The names skip L017, L018 and L020, but the underlying values stay sequential from L001
        /// = 0, so L019 is 16 and L999 is 19. Casting a number to this enum therefore follows
        /// position, not the digits in the name.
        /// </summary>
        [Description("Atingido limite máximo de usuários por licença")]
        L019,
        [Description("CNPJ não é valido para produto no pedido")]
        L021,
        [Description("Município não autorizado para produto no pedido")]
        L022,
        [Description("Produto da licenca bloqueado no pedido")]
        L999
    }
}
