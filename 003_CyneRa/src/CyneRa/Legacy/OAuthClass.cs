/*
 * Describes one sign-in provider entry: a numeric id, a string id, a display title and the
 * provider kind, with an active flag that the constructor always sets to false.
 */
namespace CyneRa.Legacy
{
    public class OAuthClass
    {
        public int id;
        public string stringId;
        public string title;
        public bool isActive;
        public OAuthType oAuthType;

        public OAuthClass(int id, string googleId, string title, OAuthType oAuthType)
        {
            this.id = id;
            // The googleId argument is stored as the string id whatever the provider kind is.
            this.stringId = googleId;
            this.title = title;
            this.oAuthType = oAuthType;
            isActive = false;
        }

        public enum OAuthType
        {
            Google = 0,
            Clever = 1,
            UAEMOE = 2
        }
    }
}
