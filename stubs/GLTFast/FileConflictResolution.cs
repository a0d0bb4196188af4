// Stand-in for GLTFast.Export.FileConflictResolution (glTFast): what to do when the file exists.
namespace GLTFast.Export
{
    public enum FileConflictResolution { Abort = 0, Overwrite = 1 }
}
