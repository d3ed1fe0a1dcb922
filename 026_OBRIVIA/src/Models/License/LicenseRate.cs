/*
 * License rates with explicit numeric ids, each carrying a Description attribute that packs three
 * comma-separated fields, with a readable rate name in the middle field. Ids start at 1 and are
 * not contiguous: 42 and 44 to 46 are unused, so code must not assume member count equals the
 * highest value. Several rates share identical description text, so the text cannot serve as a
 * unique key for finding a member.
 */
using System.ComponentModel;

namespace OBRIVIA.Models.License
{
    /// <summary>
    /// There is no member with value 0, so default(LicenseRate) matches no named member and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum LicenseRate
    {
        /// <summary>
        /// Description format is number, name, number separated by commas; for example splitting
        /// "2,Evaluation,1" on commas gives "2", "Evaluation" and "1".
        /// </summary>
        [Description("2,Evaluation,1")]
        eLicRateEvaluation = 1,
        [Description("3,Launch,1")]
        eLicRateLaunch = 2,
        [Description("3,Basic,1")]
        eLicRateBasic = 3,
        [Description("3,Premium,1")]
        eLicRatePremium = 4,
        [Description("4,Lite,1")]
        eLicRateLite = 5,
        [Description("4,Lite Plus,1")]
        eLicRateLitePlus = 6,
        [Description("5,Enterprise,0")]
        eLicRateEnterprise = 7,
        [Description("5,Enterprise Plus,1")]
        eLicEnterprisePlus = 8,
        [Description("3,CRM,1")]
        eLicCRM = 9,
        [Description("3,Brasafen 50,1")]
        eLicBrasafen50 = 10,
        [Description("3,Brasafen 100,1")]
        eLicBrasafen100 = 11,
        [Description("3,Neba 2,1")]
        eLicNeba2 = 12,
        [Description("3,GetFun 4,1")]
        eLicGetFun4 = 13,
        [Description("3,GetFun 12,1")]
        eLicGetFun12 = 14,
        [Description("3,GetFun 30,1")]
        eLicGetFun30 = 15,
        [Description("3,GetFun 50,1")]
        eLicGetFun50 = 16,
        [Description("3,GetFun Unlimited,1")]
        eLicGetFunUnlimited = 17,
        [Description("5,Ciseller,1")]
        eLicCiseller = 18,
        /// <summary>
        /// Same description text as eLicRateLaunch, so two members map to "3,Launch,1".
        /// </summary>
        [Description("3,Launch,1")]
        eLicSatLaunch = 19,
        /// <summary>
        /// Same description text as eLicRateBasic; eLicSGALITEBasic repeats it a third time.
        /// </summary>
        [Description("3,Basic,1")]
        eLicSatBasic = 20,
        [Description("3,Premium,1")]
        eLicSatPremium = 21,
        [Description("3,Cinegia 2,1")]
        eLicCinegia2 = 22,
        [Description("3,Cinegia 5,1")]
        eLicCinegia5 = 23,
        [Description("3,Cinegia 10,1")]
        eLicCinegia10 = 24,
        [Description("3,Cinegia 15,1")]
        eLicCinegia15 = 25,
        [Description("3,Cinegia 20,1")]
        eLicCinegia20 = 26,
        [Description("3,Brasafen 200,1")]
        eLicBrasafen200 = 27,
        [Description("3,Brasafen HR 50,1")]
        eLicBrasafenHR50 = 28,
        [Description("3,Brasafen HR 100,1")]
        eLicBrasafenHR100 = 29,
        [Description("3,Brasafen HR 200,1")]
        eLicBrasafenHR200 = 30,
        [Description("3,Brasafen HR 500,1")]
        eLicBrasafenHR500 = 31,
        [Description("3,Brasafen HR Unlimited,1")]
        eLicBrasafenHRUnlimited = 32,
        [Description("3,Basic,1")]
        eLicSGALITEBasic = 33,
        [Description("3,Galvodex Chófers 5,1")]
        eLicGalvodexChofers5 = 34,
        [Description("3,Galvodex Chófers 10,1")]
        eLicGalvodexChófers10 = 35,
        [Description("3,Galvodex Chófers 15,1")]
        eLicGalvodexChofers15 = 36,
        [Description("3,Galvodex Chófers 20,1")]
        eLicGalvodexChofers20 = 37,
        [Description("3,Galvodex Chófers 50,1")]
        eLicGalvodexChofers50 = 38,
        [Description("3,Galvodex Chófers 100,1")]
        eLicGalvodexChofers100 = 39,
        [Description("3,Galvodex Chófers 250,1")]
        eLicGalvodexChofers250 = 40,
        [Description("5,Galvodex Portal Cliente,1")]
        eLicGalvodexPortalCliente = 41,
        /// <summary>
        /// From here on each comma is followed by a space, so splitting "3, Configuration, 1" on
        /// commas yields " Configuration" and " 1" with leading spaces unless the parts are
        /// trimmed.
        /// </summary>
        [Description("3, Configuration, 1")]
        eLicConfiguracion = 43,
        /// <summary>
        /// Ids 44 to 46 are skipped before this member.
        /// </summary>
        [Description("4, AxPortal, 1")]
        eLicAxPortal = 47,
        [Description("3, Courier 15, 1")]
        eLicCourier15 = 48,
        [Description("3, Courier 30, 1")]
        eLicCourier30 = 49,
        [Description("3, Courier 50, 1")]
        eLicCourier20 = 50,
        [Description("3, Courier 100, 1")]
        eLicCourier100 = 51,
        [Description("5, Calvalor GMAO 5, 1")]
        eLicCalvalorGMAO5 = 52,
        [Description("5, Calvalor GMAO 10, 1")]
        eLicCalvalorGMAO10 = 53,
        [Description("5, Calvalor GMAO 20, 1")]
        eLicCalvalorGMAO20 = 54,
        [Description("5, Calvalor GMAO 30, 1")]
        eLicCalvalorGMAO30 = 55,
        [Description("3, Calvalor GMAO Unlimited, 1")]
        eLicCalvalorGMAOUnlimited = 56,
        [Description("5, Demeter, 1")]
        eLicDemeter = 57,
        [Description("5, Conciliacion5, 1")]
        eLicConciliacion5 = 58,
        [Description("3, IT FlotaGest Standard, 1")]
        eLicITFlotaGestSt = 59,
        [Description("3, IT FlotaGest Standard, Premium")]
        eLicITFlotaGestPr = 60,
        [Description("5, Brasafen Presencia, 1")]
        eLicBrasafenPresencia = 61,
        [Description("3, Gestion Courier 5, 1")]
        eLicCourier5 = 62,
        /// <summary>
        /// Highest id in use; any new rate needs a value above 63 or one of the unused gaps.
        /// </summary>
        [Description("5, AxSede, 1")]
        eLicAxSede = 63,
    }
}
