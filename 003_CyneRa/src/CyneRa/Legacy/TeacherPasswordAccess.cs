/*
 * Keeps the teacher PIN hash from SocialManager and checks an entered password by upper-casing it,
 * hashing it with GetMd5Hash and comparing the upper-cased hash.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class TeacherPasswordAccess : MonoBehaviour
    {
        public static TeacherPasswordAccess Instance;
        public string password = "";

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            password = SocialManager.Instance.teacherPIN;
        }

        public bool CheckPassword(string pw)
        {
            return SocialManager.Instance.GetMd5Hash(pw.ToUpper()).ToUpper() == password;
        }
    }
}
