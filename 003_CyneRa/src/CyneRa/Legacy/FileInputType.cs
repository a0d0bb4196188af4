namespace CyneRa.Legacy { 
    public enum FileInputType
    {
        Texture, Video, Mesh, Photo, Screenshot, MovieCapture, Stl, Zip, Text, Report, Log, Test, ARPhoto,
        // Values the callers use that were missing:
        Avatar
    }
}
