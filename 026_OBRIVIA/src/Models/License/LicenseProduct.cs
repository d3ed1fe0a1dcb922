/*
 * Licensed products with explicit numeric ids from 0 to 25, with no gaps, each carrying a
 * Description attribute with its display name. Because every value is written out, reordering
 * members keeps their numbers, and a new product takes the next free id, 26. ToString returns the
 * member name such as eLicProdCrm; the display text is only reachable by reading the
 * DescriptionAttribute through reflection on the enum field.
 */
using System.ComponentModel;

namespace OBRIVIA.Models.License
{
    public enum LicenseProduct
    {
        /// <summary>
        /// Value 0 is also what an uninitialised LicenseProduct holds, so a default value reads as
        /// undefined.
        /// </summary>
        [Description("Undefined")]
        eLicProdUndefined = 0,
        [Description("Obrivia")]
        eLicProdObrivia = 1,
        [Description("Obrivia CRM")]
        eLicProdCrm = 2,
        [Description("Obrivia PDA")]
        eLicProdPda = 3,
        [Description("NORTATEC CRM")]
        eLicProdNORTATECCrm = 4,
        [Description("Brasafen Employee Portal")]
        eLicProdBrasafenEmployeePortal = 5,
        [Description("NORTATEC NEBA")]
        eLicProdNORTATECNeba = 6,
        [Description("NORTATEC Get Fun")]
        eLicProdNORTATECGetFun = 7,
        [Description("Cliseller")]
        eLicProdTalbevikCliseller = 8,
        [Description("Obrivia SAT")]
        eLicProdSat = 9,
        [Description("Cinegia")]
        eLicProdValnonorCinegia = 10,
        [Description("Brasafen HR")]
        eLicProdBrasafenHR = 11,
        [Description("SGA Lite")]
        eLicProdSGALite = 12,
        [Description("Galvodex Chófers")]
        eLicProdGalvodexChofers = 13,
        [Description("GalvoDex Portal Cliente")]
        eLicProdGalvoDexPortalCliente = 14,
        [Description("Renravia ERP")]
        eLicProdRenraviaERP = 15,
        [Description("Sensei 10")]
        eLicProdSensei = 16,
        [Description("AxPortal")]
        eLicProdDorbetixAxPortal = 17,
        [Description("Gestion Courier")]
        eLicProdTalbevikCourier = 18,
        [Description("Calvalor GMAO")]
        eLicProdCalvalorGMAO = 19,
        [Description("Deméter")]
        eLicProdDemeter = 20,
        [Description("Renravia Conciliación")]
        eLicProdConciliacion = 21,
        [Description("IT FlotaGest")]
        eLicProdITFlotaGest = 22,
        [Description("AxSede")]
        eLicProdAxSede = 23,
        [Description("GSuite Comercial")]
        eLicProdGsuiteComercial = 24,
        /// <summary>
        /// Highest id in use; the sequence runs from 0 up to here.
        /// </summary>
        [Description("Obrivia Core")]
        eLicProdObriviaCore = 25,
    }
}
