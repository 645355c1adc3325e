using System;
using Android.Gms.Tasks;

namespace TorvaNia.Droid
{
    /// <summary>
    /// Hands the result of a Google Play services task to a delegate.
    /// </summary>
    public class FCMOnSuccessListener<T> : Java.Lang.Object, IOnSuccessListener where T : Java.Lang.Object
    {
        private readonly Action<T> onSuccess;

        public FCMOnSuccessListener(Action<T> onSuccess)
        {
            this.onSuccess = onSuccess;
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            onSuccess((T)result);
        }
    }

    /// <summary>
    /// Hands the exception of a failed task to a delegate.
    /// </summary>
    public class FCMOnFailureListener : Java.Lang.Object, IOnFailureListener
    {
        private readonly Action<Java.Lang.Exception> onFailure;

        public FCMOnFailureListener(Action<Java.Lang.Exception> onFailure)
        {
            this.onFailure = onFailure;
        }

        public void OnFailure(Java.Lang.Exception e)
        {
            onFailure(e);
        }
    }

    /// <summary>
    /// Hands a finished task, successful or not, to a delegate. T is the task's result type.
    /// </summary>
    public class FCMOnCompleteListener<T> : Java.Lang.Object, IOnCompleteListener where T : Java.Lang.Object
    {
        private readonly Action<Task> onComplete;

        public FCMOnCompleteListener(Action<Task> onComplete)
        {
            this.onComplete = onComplete;
        }

        public void OnComplete(Task task)
        {
            onComplete(task);
        }
    }
}
