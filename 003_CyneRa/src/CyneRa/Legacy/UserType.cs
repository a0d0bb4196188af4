/*
 * User roles stored as int, with Student first at 0 and Parent last at 3.
 */
namespace CyneRa.Legacy { 
    public enum UserType : int
    {
        Student,
        Educator,
        Other,
        Parent 
    }
}
