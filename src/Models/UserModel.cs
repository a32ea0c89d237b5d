/*
 * Keeps the signed-in user's state app-wide: flags, name and ids go to MAUI Preferences, while the
 * password goes to SecureStorage. Every property is static and reads the store on each access, so
 * all callers share one value. Logout resets each stored value in a fixed order inside a try
 * block.
 */
using System;
using Microsoft.Maui.Storage;

namespace pribeNor.Models
{
    public class UserModel
    {
        //Preferences
        private const bool isAuthenticated = false;
        private const bool fullAccount = false;
        private const string username = "";
        private const string password = "";
        private const string userId = "";

        private const string costumerId = "";
        private const string costumerName = "";

        /// <summary>
        /// The bool defaults mean a fresh install reads as not authenticated and not a full
        /// account.
        /// </summary>
        public static bool IsAuthenticated
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(IsAuthenticated), UserModel.isAuthenticated);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(IsAuthenticated), value);
            }
        }

        public static bool FullAccount
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(FullAccount), UserModel.fullAccount);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(FullAccount), value);
            }
        }

        public static string Username
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(Username), UserModel.username);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(Username), value);
            }
        }

        // The password is kept in the phone's secure storage, not in Preferences
        public static string Password
        {
            get
            {
                // GetAsync is blocked on with .Result; when no password has been stored it yields
                // null, and the ?? falls back to the constant.
                return Microsoft.Maui.Storage.SecureStorage.GetAsync(nameof(Password)).Result ?? UserModel.password;
            }
            set
            {
                // Wait blocks until SecureStorage has stored the value, so the next get sees it.
                Microsoft.Maui.Storage.SecureStorage.SetAsync(nameof(Password), value).Wait();
            }
        }

        public static string UserId
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(UserId), UserModel.userId);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(UserId), value);
            }
        }

        /// <summary>
        /// The key is CostumerId, which differs from ServerConnectionModels.CustomerId, so the two
        /// ids are stored apart.
        /// </summary>
        public static string CostumerId
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(CostumerId), UserModel.costumerId);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(CostumerId), value);
            }
        }

        public static string CostumerName
        {
            get
            {
                return Microsoft.Maui.Storage.Preferences.Get(nameof(CostumerName), UserModel.costumerName);
            }
            set
            {
                Microsoft.Maui.Storage.Preferences.Set(nameof(CostumerName), value);
            }
        }

        //End of Preferences

        public static void Logout()
        {
            // Any exception ends the block at the failing assignment and is then discarded, so
            // later values stay as they were. For example, if the Password write throws, UserId,
            // CostumerId and CostumerName keep their old values.
            try
            {
                IsAuthenticated = false;
                FullAccount = false;
                Username = "";
                Password = "";
                UserId = "";
                CostumerId = "";
                CostumerName = "";
            }
            catch (Exception)
            {
            }
        }
    }
}
