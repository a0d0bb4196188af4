using System.Collections.Generic;
using DataModel;


namespace DataModel
{
	/// <summary>
	/// Holds a surface's transform together with its action history, and CurrentActionIndex marks
	/// the position in that history.
	/// </summary>
	[ProtoBuf.ProtoContract()]
    public class SerializableSurfaceData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the cloth unique identifier.
        /// </summary>
        /// <value>
        /// The cloth unique identifier.
        /// </value>
        [ProtoBuf.ProtoMember(1)]
        public string UniqueId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default plane.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is default plane; otherwise, <c>false</c>.
        /// </value>
        [ProtoBuf.ProtoMember(2)]
        public bool IsDefaultPlane { get; set; }

        /// <summary>
        /// Gets or sets the cloth transform matrix.
        /// </summary>
        /// <value>
        /// The cloth transform matrix.
        /// </value>
        [ProtoBuf.ProtoMember(3)]
        public SerializableMatrix SurfaceTransformMatrix { get; set; }

        /// <summary>
        /// Gets or sets the cloth action list.
        /// </summary>
        /// <value>
        /// The cloth action list.
        /// </value>
        [ProtoBuf.ProtoMember(4)]
        public List<SketchRecordActionGeneric> SurfaceActionRecords { get; set; } = new List<SketchRecordActionGeneric>();

        /// <summary>
        /// Gets or sets the current index of the cloth action.
        /// </summary>
        /// <value>
        /// The current index of the cloth action.
        /// </value>
        [ProtoBuf.ProtoMember(5)]
        public int CurrentActionIndex { get; set; } = 0;

        [ProtoBuf.ProtoMember(6)]
        public string MeshUID { get; set; }

		#endregion


		#region Methods

		/// <summary>
		/// Gets the serializable data.
		/// </summary>
		/// <returns></returns>
		protected SerializableSurfaceData GetSerializableData()
		{
			return new SerializableSurfaceData()
			{
				UniqueId = UniqueId,
				IsDefaultPlane = IsDefaultPlane,
				SurfaceTransformMatrix = (SurfaceTransformMatrix == null) ? null : SurfaceTransformMatrix.GetClone(),
				SurfaceActionRecords = new List<SketchRecordActionGeneric>(SurfaceActionRecords),
				CurrentActionIndex = CurrentActionIndex,
				MeshUID = MeshUID
			};
		}

		#endregion
	}
}
