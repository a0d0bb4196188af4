namespace CyneRa.Legacy { 
    //NOTE: ORDER OF THESE ENUMS CANNOT BE EDITED, AS DEPLOYED APPS ALREADY HAVE THESE VALUES HARD CODED
    public enum EnuMessageIconScreenType {
        LikeMind = 0,
        Hard = 1,
        MissionStar = 2,
        BrokenHeart = 3
    }
}
