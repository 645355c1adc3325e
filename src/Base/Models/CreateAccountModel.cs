using System;
using TorvaNia.RxWebApi;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// What the create-account pages collect, carried through the store search and the terms
    /// page. The flags tell AccountController.CreateAccountControl which step comes next.
    /// </summary>
    public class CreateAccountModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// DateTime.MinValue until a date of birth is entered.
        /// </summary>
        public DateTime Dob { get; set; } = DateTime.MinValue;
        public string RxNumber { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public CompanyStore SelectedStore { get; set; }

        public bool IsAcceptedTOS { get; set; }
        public bool IsEnteredInfo { get; set; }
        public bool IsNewStoreSelected { get; set; }
        public bool IsGotSearchAddress { get; set; }
        public bool IsStoreSetToFavorite { get; set; }
    }
}
