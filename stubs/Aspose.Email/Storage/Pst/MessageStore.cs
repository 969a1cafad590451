// Stand-in for the Aspose.Email PST library: store-wide settings (password, display name).
using System;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>
    /// Store-wide settings of a <see cref="PersonalStorage"/>.
    /// </summary>
    public class MessageStore
    {
        private readonly PersonalStorage _owner;

        internal MessageStore(PersonalStorage owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// True when the store has a non-empty password.
        /// </summary>
        public bool IsPasswordProtected
        {
            get { return !string.IsNullOrEmpty(_owner.Data.Password); }
        }

        /// <summary>
        /// True when the password equals the stored one (ordinal compare).
        /// </summary>
        public bool IsPasswordValid(string password)
        {
            return string.Equals(_owner.Data.Password ?? "", password ?? "", StringComparison.Ordinal);
        }

        /// <summary>
        /// Sets the store's display name.
        /// </summary>
        public void ChangeDisplayName(string name)
        {
            _owner.Data.DisplayName = name;
            _owner.MarkChanged();
        }
    }
}
