// Stand-in for Firebase.FirebaseException (Firebase): an error of a Firebase call, with its numeric error code.
namespace Firebase
{
    public class FirebaseException : System.Exception
    {
        public int ErrorCode { get; private set; }

        public FirebaseException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }
}
