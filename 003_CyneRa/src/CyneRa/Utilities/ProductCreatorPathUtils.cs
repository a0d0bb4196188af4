/*
 * Builds full paths to ready-made warning assets for three cases: an empty design, an unsupported
 * design and a design with no 3D shape. Model, image and OBJ-folder paths sit in a PreMadeDesigns
 * folder under the streaming assets path. Each OBJ zip path points into MakerAssets.PATH_EXPORT
 * instead. Every property recomputes its path on each read, and none checks that the file exists.
 */
using UnityEngine;

namespace CyneRa.Utilities
{
    public class ProductCreatorPathUtils
    {
        #region WarningPlaceMentsPathUtils

        /// <summary>
        /// The properties below join these names to PreMadeDesignFolderPath; the OBJ entries name a
        /// folder, not a file.
        /// </summary>
        private const string EmptyDesignWarningGLBFileName = "EmptyDesignWarning.glb";
        private const string EmptyDesignWarningOBJFolderName = "EmptyDesignWarning";
        private const string EmptyDesignWarningSTLFileName = "EmptyDesignWarning.stl";
        private const string EmptyDesignWarningPNGFileName = "EmptyDesignWarning.png";
        private const string EmptyDesignWarningPNG_ThumbnailFileName = "EmptyDesignWarning_thumb.png";


        private const string UnsupportedDesignWarningGLBFileName = "UnsupportedDesignWarning.glb";
        private const string UnsupportedDesignWarningOBJFolderName = "UnsupportedDesignWarning";
        private const string UnsupportedDesignWarningSTLFileName = "UnsupportedDesignWarning.stl";
        private const string UnsupportedDesignWarningPNGFileName = "UnsupportedDesignWarning.png";
        private const string UnsupportedDesignWarningPNG_ThumbnailFileName = "UnsupportedDesignWarning_thumb.png";


        /// <summary>
        /// The no-3D-shape case has model files only, with no PNG or thumbnail names.
        /// </summary>
        private const string No3DShapeWarningGLBFileName = "No3DShapeWarning.glb";
        private const string No3DShapeWarningOBJFolderName = "No3DShapeWarning";
        private const string No3DShapeWarningSTLFileName = "No3DShapeWarning.stl";

        /// <summary>
        /// Path.Combine uses the running platform's separator, giving
        /// &lt;streamingAssetsPath&gt;/PreMadeDesigns on most platforms.
        /// </summary>
        public static string PreMadeDesignFolderPath => System.IO.Path.Combine(Application.streamingAssetsPath, "PreMadeDesigns");

        public static string GetEmptyDesignWarningGLBFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, EmptyDesignWarningGLBFileName);
        public static string GetEmptyDesignWarningOBJFolderPath => System.IO.Path.Combine(PreMadeDesignFolderPath, EmptyDesignWarningOBJFolderName);
        /// <summary>
        /// The zip name is written inline rather than taken from a constant. The zip is placed in
        /// the export folder, not beside the other warning assets.
        /// </summary>
        public static string GetEmptyDesignWarningOBJZipPath => System.IO.Path.Combine(CyneRa.Legacy.MakerAssets.PATH_EXPORT, "EmptyDesignWarning.zip");

        public static string GetEmptyDesignWarningSTLFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, EmptyDesignWarningSTLFileName);
        public static string GetEmptyDesignWarningPNGFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, EmptyDesignWarningPNGFileName);
        public static string GetEmptyDesignWarningPNG_ThumbnailFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, EmptyDesignWarningPNG_ThumbnailFileName);



        public static string GetUnsupportedDesignWarningGLBFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, UnsupportedDesignWarningGLBFileName);
        public static string GetUnsupportedDesignWarningOBJFolderPath => System.IO.Path.Combine(PreMadeDesignFolderPath, UnsupportedDesignWarningOBJFolderName);
        public static string GetUnsupportedDesignWarningOBJZipPath => System.IO.Path.Combine(CyneRa.Legacy.MakerAssets.PATH_EXPORT, "UnsupportedDesignWarning.zip");       
        public static string GetUnsupportedDesignWarningSTLFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, UnsupportedDesignWarningSTLFileName);
        public static string GetUnsupportedDesignWarningPNGFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, UnsupportedDesignWarningPNGFileName);
        public static string GetUnsupportedDesignWarningPNG_ThumbnailFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, UnsupportedDesignWarningPNG_ThumbnailFileName);


        /// <summary>
        /// All three cases follow one pattern: adding a case takes a name constant plus one
        /// property per format.
        /// </summary>
        public static string GetNo3DShapeWarningGLBFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, No3DShapeWarningGLBFileName);
        public static string GetNo3DShapeWarningOBJFolderPath => System.IO.Path.Combine(PreMadeDesignFolderPath, No3DShapeWarningOBJFolderName);
        public static string GetNo3DShapeWarningOBJZipPath => System.IO.Path.Combine(CyneRa.Legacy.MakerAssets.PATH_EXPORT, "No3DShapeWarning.zip");
        public static string GetNo3DShapeWarningSTLFilePath => System.IO.Path.Combine(PreMadeDesignFolderPath, No3DShapeWarningSTLFileName);


        #endregion
    }
}
