using System;

namespace TorvaNia.Base.Models
{
    /// <summary>
    /// An error whose title and message are meant to be shown to the user as they are.
    /// TextAlignment is the alert's text alignment: -1 start, 0 center (the default), 1 end.
    /// </summary>
    public class UserException : Exception
    {
        public string Title { get; set; }
        public int TextAlignment { get; set; }

        public UserException(string title, string message)
            : base(message)
        {
            Title = title;
        }

        public UserException(string title, string message, Exception inner)
            : base(message, inner)
        {
            Title = title;
        }

        /// <summary>
        /// Gives the title and message to show for any exception: a UserException (also one
        /// wrapped in an AggregateException) shows its own, anything else a general error.
        /// </summary>
        public static void TranslateException(Exception ex, out string title, out string message)
        {
            if (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
            {
                ex = aggregate.InnerException;
            }

            if (ex is UserException userException)
            {
                title = userException.Title;
                message = userException.Message;
                return;
            }

            title = "Error";
            message = "An unexpected error occurred, please try again later.";
        }
    }
}
