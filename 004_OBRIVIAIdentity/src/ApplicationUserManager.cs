using System.Collections.Generic;
using System.Linq;
using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;
using OBRIVIA.Caching;
using cyriMex.Identity;


namespace OBRIVIA.Identity
{
    /// <summary>
    /// Adds a combined name-or-email lookup with app-specific rules, and a role lookup.
    /// </summary>
    public class ApplicationUserManager<TUser> : UserManager<TUser>
        where TUser : ApplicationUser
    {
        public ApplicationUserManager(
                IUserStore<TUser> store,
                IOptions<IdentityOptions> optionsAccessor,
                IPasswordHasher<TUser> passwordHasher,
                IEnumerable<IUserValidator<TUser>> userValidators,
                IEnumerable<IPasswordValidator<TUser>> passwordValidators,
                ILookupNormalizer keyNormalizer,
                IdentityErrorDescriber errors,
                System.IServiceProvider services,
                ILogger<UserManager<TUser>> logger)
            : base(store,
                    optionsAccessor,
                    passwordHasher,
                    userValidators,
                    passwordValidators,
                    keyNormalizer,
                    errors,
                    services,
                    logger)
        {
        }

        /// <summary>
        /// Tries the user name first, then the email. Returns null when nothing matches, for guest
        /// or WebAPI-only users, and on lookup errors. TwoFactorEnabled is changed on the returned
        /// object: forced off when MFA_Type exists but is blank, otherwise switched on when the
        /// user's role requires it.
        /// </summary>
        public TUser FindByEmailOrUserName(string username)
        {
            try
            {
                var user = base.FindByNameAsync(username).Result;
                if (user == null)
                {
                    user = base.FindByEmailAsync(username).Result;
                }

                if (user != null)
                {
                    if (user.UserName?.ToLower() == "guest")
                        throw new System.InvalidOperationException("guest is not a valid username");

                    if (user.ExclusiveWebAPI == true)
                        throw new System.Exception("This user cannot access, it is for exclusive use of the WebAPI.");

                    if (Config.AppSettings.Contains("MFA_Type") && Util.IsBlank(Config.AppSettings["MFA_Type"].Value))
                    {
                        user.TwoFactorEnabled = false;
                    }

                    else if (!user.TwoFactorEnabled) //If user is not enabled for 2fa, check if role is. 
                    {
                        ApplicationRole role = FindRole(user.RoleId);
                        if (role != null && (role.TwoFactorEnabled == true))
                            user.TwoFactorEnabled = true;
                    }
                }

                return user;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the role only when exactly one row matches; zero or several rows give null.
        /// Quotes in the id are doubled to keep it inside the literal.
        /// </summary>
        public ApplicationRole FindRole(string roleId)
        {
            DataManager dalc = new DataManager("ConfConnectionString", false);

            System.Data.DataTable dataTable = dalc.DataTable("select * " +
                                                             "from AspNetRoles " +
                                                             "where AspNetRoles.Id = '" + roleId?.Replace("'", "''") + "'"
                                                            );
            if (dataTable.Rows.Count == 1)
            {
                return new ApplicationRole(dataTable.Rows[0]);
            }
            else
                return null;
        }

        public override Task<IList<string>> GetRolesAsync(TUser user)
        {
            return base.GetRolesAsync(user);
        }
    }
}
