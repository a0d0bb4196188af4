// Stand-in for GLTFast.Export.ExportSettings (glTFast): the export's format, conflict rule and components.
namespace GLTFast.Export
{
    public class ExportSettings
    {
        public GltfFormat Format { get; set; } = GltfFormat.Json;
        public FileConflictResolution FileConflictResolution { get; set; } = FileConflictResolution.Abort;
        public ComponentType ComponentMask { get; set; } = ComponentType.All;
    }
}
