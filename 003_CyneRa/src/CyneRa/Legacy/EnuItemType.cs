namespace CyneRa.Legacy { 
    //NOTE: ORDER OF THESE ENUMS CANNOT BE EDITED, AS DEPLOYED APPS ALREADY HAVE THESE VALUES HARD CODED
    public enum EnuItemType { Design, Mesh,
 // Values the callers use that were missing:
 None
}
}
