/*
 * Holds a controller user's name and password with a repeat field, and validates them through
 * IDataErrorInfo. Each field lookup returns a localized message or an empty string, and records
 * current failures in a per-field Messages dictionary. Both password setters announce both
 * password properties, so a change to either one makes a binding re-check the match. Error and
 * Messages are left out of JSON.
 */
using Newtonsoft.Json;
using JaldeMex.Omega.Common.Toolkit;
using JaldeMex.Omega.Services.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace JaldeMex.Omega.Services.Controllers
{
    public class UserAccount : NotifyPropertyChangedBase, IDataErrorInfo
    {
        private string userName;
        private string password;
        private string repeatPassword;
        private readonly Dictionary<string, string> messages;

        /// <summary>
        /// Takes the password first and the user name second, and starts the repeat field empty.
        /// </summary>
        public UserAccount(string pass, string user)
        {
            userName = user;
            password = pass;
            repeatPassword = "";
            messages = new Dictionary<string, string>();
        }

        /// <summary>
        /// Leaves all three fields null, so a fresh account fails the name and password checks
        /// while the repeat check passes, since null equals null.
        /// </summary>
        public UserAccount()
        {
            messages = new Dictionary<string, string>();
        }

        public string UserName
        {
            get => userName;
            set
            {
                if (userName != value)
                {
                    userName = value;
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(RepeatPassword));
                }
            }
        }

        public string RepeatPassword
        {
            get => repeatPassword;
            set
            {
                if (repeatPassword != value)
                {
                    repeatPassword = value;
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(RepeatPassword));
                }
            }
        }

        [JsonIgnore]
        public string Error => null;

        [JsonIgnore]
        public Dictionary<string, string> Messages => messages;

        /// <summary>
        /// A field keeps only its first recorded message, and the Messages notice is raised even
        /// when the dictionary is unchanged.
        /// </summary>
        private void AddErrorMessage(string field, string error)
        {
            if (!Messages.ContainsKey(field))
            {
                Messages.Add(field, error);
            }

            OnPropertyChanged("Messages");
        }

        private void RemoveErrorMessage(string field)
        {
            if (Messages.ContainsKey(field))
            {
                Messages.Remove(field);
            }

            OnPropertyChanged("Messages");
        }

        /// <summary>
        /// The name check clears its entry before testing, while the password checks clear their
        /// entry only on success.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string error = String.Empty;

                switch (columnName)
                {
                    case "UserName":
                        RemoveErrorMessage("UserName");
                        // Names of 2 to 20 characters pass the length test, so a one-letter name
                        // fails here. A name of valid length that contains a space, such as two
                        // words, fails the character test instead, which allows only ASCII
                        // letters, digits, hyphen and underscore.
                        if (UserName == null || UserName.Length < 2 || UserName?.Length > 20)
                        {
                            error = Resources_Preferences.txtLoginLength;
                            AddErrorMessage("UserName", error);
                        }
                        else if (UserName != null && !Regex.IsMatch(UserName, @"^[a-zA-Z0-9-_]+$"))
                        {
                            error = Resources_Preferences.txtLoginCharacters;
                            AddErrorMessage("UserName", error);
                        }
                        break;
                    case "Password":
                        // Passwords need 6 to 20 characters, and these bounds are passed as format
                        // arguments to the message.
                        if (Password == null || Password.Length < 6 || Password?.Length > 20)
                        {
                            error = string.Format(Resources_Preferences.txtPasswordLength, 6, 20);
                            AddErrorMessage("Password", error);
                        }
                        else
                        {
                            RemoveErrorMessage("Password");
                        }

                        break;
                    case "RepeatPassword":
                        // The comparison is ordinal, so a difference in case counts as a mismatch.
                        if (!string.Equals(RepeatPassword, Password))
                        {
                            error = Resources_Preferences.txtDifferentPasswords;
                            AddErrorMessage("RepeatPassword", error);
                        }
                        else
                        {
                            RemoveErrorMessage("RepeatPassword");
                        }

                        break;
                }

                return error;
            }
        }
    }
}
