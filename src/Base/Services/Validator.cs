using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace TorvaNia.Base.Services
{
    /// <summary>
    /// Checks and normalises what users type into the forms: dates of birth, email addresses,
    /// US phone numbers, zip codes and Rx numbers.
    /// </summary>
    public class Validator
    {
        public static readonly Validator Instance = new Validator();

        /// <summary>
        /// Dates are typed the US way, mm/dd/yyyy.
        /// </summary>
        public static readonly CultureInfo DateCulture = CultureInfo.GetCultureInfo("en-US");

        public DateValidator Date { get; } = new DateValidator();
        public EmailValidator Email { get; } = new EmailValidator();
        public PhoneNumberValidator PhoneNumber { get; } = new PhoneNumberValidator();
        public ZipCodeValidator ZipCode { get; } = new ZipCodeValidator();
        public RxNumberValidator RxNumber { get; } = new RxNumberValidator();

        public class DateValidator
        {
            /// <summary>
            /// A date that parses, is not in the future and is no more than 150 years ago.
            /// </summary>
            public bool IsValidDateOfBirth(string text)
            {
                DateTime date;
                if (string.IsNullOrWhiteSpace(text) || !DateTime.TryParse(text, DateCulture, DateTimeStyles.None, out date))
                {
                    return false;
                }
                return date.Date <= DateTime.Today && date.Year > DateTime.Today.Year - 150;
            }

            public string Format(DateTime date)
            {
                return date.ToString("MM/dd/yyyy", DateCulture);
            }
        }

        public class EmailValidator
        {
            static readonly Regex Pattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

            public bool IsValid(string email)
            {
                return !string.IsNullOrWhiteSpace(email) && Pattern.IsMatch(email.Trim());
            }
        }

        public class PhoneNumberValidator
        {
            /// <summary>
            /// Keeps the digits only; null gives an empty string.
            /// </summary>
            public string Clean(string phone)
            {
                return new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
            }

            /// <summary>
            /// Ten digits, or eleven starting with the country code 1.
            /// </summary>
            public bool IsValid(string phone)
            {
                var digits = Clean(phone);
                return digits.Length == 10 || (digits.Length == 11 && digits[0] == '1');
            }

            /// <summary>
            /// (555) 123-4567, or the number as given when it is not valid.
            /// </summary>
            public string Format(string phone)
            {
                if (!IsValid(phone))
                {
                    return phone;
                }
                var digits = Clean(phone);
                digits = digits.Substring(digits.Length - 10);
                return $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}";
            }
        }

        public class ZipCodeValidator
        {
            static readonly Regex Pattern = new Regex(@"^\d{5}(-\d{4})?$");

            public bool IsValid(string zip)
            {
                return !string.IsNullOrWhiteSpace(zip) && Pattern.IsMatch(zip.Trim());
            }
        }

        public class RxNumberValidator
        {
            static readonly Regex Pattern = new Regex(@"^\d[\d-]{2,19}$");
            static readonly Regex TransferPattern = new Regex(@"^[A-Za-z0-9][A-Za-z0-9-]{0,19}$");

            /// <summary>
            /// An Rx number of this pharmacy: digits, with dashes allowed after the first.
            /// </summary>
            public bool IsValid(string rxNumber)
            {
                return !string.IsNullOrWhiteSpace(rxNumber) && Pattern.IsMatch(rxNumber.Trim());
            }

            /// <summary>
            /// An Rx number of another pharmacy, which may contain letters.
            /// </summary>
            public bool IsValidForTransfers(string rxNumber)
            {
                return !string.IsNullOrWhiteSpace(rxNumber) && TransferPattern.IsMatch(rxNumber.Trim());
            }
        }
    }
}
