/*
 * Serializable data holders for the print check, passed between its steps. IntersectShapeGroupInfo
 * carries one shape's inputs, and GroupIntersectingShapes sets its GroupId. UnionedGroupInfo
 * collects one group's merged mesh, its volume and the shapes it came from. PrintCheckUnionResult
 * gathers those per group id, with the largest and base groups.
 */
using CyneRa.Legacy;
using System;
using System.Collections.Generic;
using Custom.Tool;
using MCut_Dotnet;
using MEC;
using SmartLocalization;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using ColorUtility = UnityEngine.ColorUtility;
using Mesh = UnityEngine.Mesh;
using Vector3 = UnityEngine.Vector3;
using Mathf = UnityEngine.Mathf;

namespace CyneRa.PrintCheck.FSM
{
	[Serializable]
	public class IntersectShapeGroupInfo
	{
		public ViewShape TargetViewShape { get; set; }
		/// <summary>
		/// GroupIntersectingShapes takes the shape's bounds from these vertices, moved to world
		/// space through ShapeTransform unless IsWorldSpace is set. A null input or one with no
		/// vertices ends up in a group of its own.
		/// </summary>
		public MCutInput TargetMCutInput { get; set; }
		public MCutInput ValidatedWorldMCutInput { get; set; }
		/// <summary>
		/// Numbered from 1, in the order each group's first member appears in the input list.
		/// </summary>
		public int GroupId { get; set; }
	}

	[Serializable]
	public class UnionedGroupInfo
	{
		public int GroupId {get; set; }
		public float UnionedShapeVolume { get; set; }
		public MeshFilter UnionedShapeFilter { get; set; }
		public MeshRenderer UnionedShapeRenderer { get; set; }
		public MCutInput UnionedResultInput { get; set; }
		public List<IntersectShapeGroupInfo> ChildIntersectedShapeInfos { get; set; }
	}

	[Serializable]
	public class PrintCheckUnionResult
	{
		public string ErrorMsg {get; set;}
		public int LargestUnionShapeGroupId { get; set; }
		public float LargestUnionShapeVolume { get; set; }
		public int BaseUnionShapeGroupId { get; set; }
		/// <summary>
		/// Starts empty, not null.
		/// </summary>
		public HashSet<int> BaseUnionShapeGroupIds { get; set; } = new HashSet<int>();
		public Dictionary<int, UnionedGroupInfo> UnionedGroupInfos { get; set; } = new Dictionary<int, UnionedGroupInfo>();
	}
}
