/*
 * Describes the current user: identity values fixed at construction, plus login, skin, language
 * and company values that can be set later.
 */
using System;

namespace Fenlalio.CommonLibrary.Security
{
    /// <summary>
    /// Marked serializable so the whole context can be stored and restored with binary
    /// serialization.
    /// </summary>
    [Serializable]
    public class UserContext
    {
        public UserContext(string userHostAddress, string sessionId, string userCode, string loginUserCode, string companyCode)
        {
            UserHostAddress = userHostAddress;
            SessionId = sessionId;
            UserCode = userCode;
            LoginUserCode = loginUserCode;
            CompanyCode = companyCode;
        }

        public string UserHostAddress { get; }

        public string SessionId { get; }

        public string UserCode { get; }

        public string LoginUserCode { get; }

        public string CompanyCode { get; }

        /// <summary>
        /// Holds Guid.Empty until something assigns it.
        /// </summary>
        public Guid LoginGUID { get; set; }

        public string LoginSkinCode { get; set; }

        public string OriginalSkinCode { get; set; }

        public string CurrentLanguage { get; set; }

        public string DefaultLanguage { get; set; }

        public string CultureCode { get; set; }

        public string CurrentCompanyName { get; set; }
    }
}
