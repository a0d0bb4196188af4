using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Clipper2Lib;
using MCut_Dotnet;
using CyneRa.Geometry3Sharp;
using CyneRa.Legacy;
using Poly2Tri;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.SvgImporter
{
	public static class SvgImporterHelper
	{
		/// <summary>
		/// One closed outline in the contour pipeline. Before ResolveSvgFillContours only points is
		/// set; after it, isHole and parent describe the Clipper polygon tree and signedArea is
		/// filled in.
		/// </summary>
		private class SvgContour
		{
			public List<Vector3> points;

			/// <summary>
			/// Filled only by AddSvgPolyTreeContour. After its orientation fix it is zero or
			/// positive for solids and negative for holes.
			/// </summary>
			public float signedArea;

			public bool isHole;

			/// <summary>
			/// Index of the enclosing contour in the same resolved list, or -1 for a top-level
			/// outline. TryBuildSvgMesh uses it to attach each hole to its solid.
			/// </summary>
			public int parent = -1;
		}

		/// <summary>
		/// Throwaway target for the yes/no popup, which calls ConfirmDrawerShapeDelete on it by
		/// method name. RequestDrawerShapeDelete creates one receiver per request, and the receiver
		/// destroys its own GameObject once it has passed the answer on.
		/// </summary>
		private class DrawerShapeDeleteReceiver : MonoBehaviour
		{
			public void ConfirmDrawerShapeDelete(bool confirmed)
			{
				SvgImporterHelper.ConfirmDrawerShapeDelete(confirmed);
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		/// <summary>
		/// 1048576 bytes is 1 MiB. Files over this size are refused before they are decoded or sent
		/// to the server check.
		/// </summary>
		public const int SVG_MAX_FILE_BYTES = 1048576;

		/// <summary>
		/// How long ImportSvgWhileShowingProgress polls for the allowance reply, counted in
		/// unscaled time so a paused time scale does not stretch the wait.
		/// </summary>
		private const float SVG_ALLOWANCE_REPLY_TIMEOUT_SECONDS = 5f;

		/// <summary>
		/// Total point budget across all contours. SimplifySvgContours keeps doubling its tolerance
		/// until the total fits, and TryBuildSvgMesh refuses the build if the total is still over
		/// the budget.
		/// </summary>
		private const int SVG_MAX_CONTOUR_POINTS = 6000;

		/// <summary>
		/// Caps on the finished extruded mesh, both caps and walls included, checked after
		/// triangulation.
		/// </summary>
		private const int SVG_MAX_MESH_VERTICES = 30000;

		private const int SVG_MAX_MESH_TRIANGLES = 30000;

		/// <summary>
		/// Above this number of splines the one-shape-per-subpath fallback is refused, and
		/// TryGetSvgSolidFillColor merges mixed colours into the first colour instead of failing.
		/// </summary>
		private const int SVG_MAX_SEPARATE_SPLINE_FALLBACK = 32;

		/// <summary>
		/// Colour-trace screening needs at least 64 path tags and 16 distinct visible fills before
		/// it looks for a full-canvas background path.
		/// </summary>
		private const int SVG_COLOUR_TRACE_MIN_PATHS = 64;

		private const int SVG_COLOUR_TRACE_MIN_FILLS = 16;

		/// <summary>
		/// Band for the coverage ratio in CanSvgSplineBeFilled. The triangulated area divided by
		/// the area the outline encloses must lie between 0.99 and 1.01.
		/// </summary>
		private const float SVG_MIN_FILL_COVERAGE = 0.99f;

		private const float SVG_MAX_FILL_COVERAGE = 1.01f;

		/// <summary>
		/// Contours whose absolute area is below this are dropped after simplification. The
		/// contours are already normalised into a unit box at that point, so this is a fraction of
		/// that box.
		/// </summary>
		private const float SVG_MIN_CONTOUR_AREA = 1E-05f;

		/// <summary>
		/// Clipper works on 64-bit integer coordinates. The conversions below multiply by this
		/// factor, written there as the literal 1000000, and map back with 1E-06, so six decimal
		/// places survive the round trip.
		/// </summary>
		private const long SVG_CLIPPER_SCALE = 1000000L;

		public const string SVG_IMPORT_CATEGORY = "_drawn";

		private const string SVG_IMPORT_TAG = "svg";

		/// <summary>
		/// The bare "svg" tag is what marks a shape as imported. "svg-import-count" marks the one
		/// shape of an import that counts toward the allowance. The colour prefixes are followed by
		/// RGBA hex. "svg-piece:" is followed by id|x|y|scale on a group's first piece, and
		/// "svg-piece-member" marks the pieces the drawer hides.
		/// </summary>
		private const string SVG_IMPORT_ID_TAG_PREFIX = "svg-import:";

		private const string SVG_IMPORT_COUNT_TAG = "svg-import-count";

		private const string SVG_PRIMARY_COLOR_TAG_PREFIX = "svg-color:";

		private const string SVG_SECONDARY_COLOR_TAG_PREFIX = "svg-color2:";

		private const string SVG_GROUP_PIECE_TAG_PREFIX = "svg-piece:";

		private const string SVG_GROUP_MEMBER_TAG = "svg-piece-member";

		/// <summary>
		/// AddSvgImportGroup waits up to this long for each of its two download stages (metadata,
		/// then base data), each with its own deadline in real time.
		/// </summary>
		private const float SVG_GROUP_DOWNLOAD_TIMEOUT_SECONDS = 60f;

		/// <summary>
		/// Background of rasterised drawer icons. GetSvgIconBackground switches to white when the
		/// shape colour is too close to it.
		/// </summary>
		private static readonly Color32 SVG_ICON_BACKGROUND = new Color32((byte)23, (byte)176, (byte)166, byte.MaxValue);

		/// <summary>
		/// Icons are rasterised at 256 pixels square and copied into a 64 pixel thumbnail.
		/// </summary>
		private const int SVG_ICON_SIZE = 256;

		private const int SVG_ICON_THUMB_SIZE = 64;

		/// <summary>
		/// Poly2Tri receives points multiplied by 10000 and its results are multiplied back by
		/// 0.0001. Since contours are normalised to a unit box first, a contour spans about 10000
		/// triangulator units.
		/// </summary>
		private const float SVG_TRIANGULATION_SCALE = 10000f;

		private const float SVG_TRIANGULATION_INVERSE_SCALE = 0.0001f;

		private const bool ALLOW_DELETING_DRAWN_SHAPES = false;

		private const bool ALLOW_DELETING_IMPORTED_SVG_SHAPES = true;

		/// <summary>
		/// Set by RequestDrawerShapeDelete and cleared by ConfirmDrawerShapeDelete. A second
		/// request made before the answer arrives replaces the first id.
		/// </summary>
		private static string pendingShapeDeleteUid;

		/// <summary>
		/// IsSvgMeshUsableByMCut multiplies vertices by the canvas scale of 20 and then welds them
		/// on a grid of 1E-05 canvas units.
		/// </summary>
		private const float SVG_MCUT_WELD_GRID = 1E-05f;

		private const float SVG_MCUT_CANVAS_SCALE = 20f;

		/// <summary>
		/// Cleared at the start of ImportAndReportOutcome and set by ShowSvgImportFailure, so the
		/// outcome event is not sent twice for one import.
		/// </summary>
		private static bool _svgImportFailureReported;

		/// <summary>
		/// Entry point for an import. A null payload skips the size check. When MakerAssets has no
		/// instance, the server check runs without a loading indicator; otherwise a coroutine on
		/// MakerAssets shows the indicator while it waits.
		/// </summary>
		public static void TryImportSvg(ref byte[] data, string fileName, string[] aTags, bool bIsInDrawer)
		{
			LanguageManager instance = LanguageManager.Instance;
			// The size check runs on the raw bytes, before any decoding or network call. Example:
			// a 2,000,000-byte file is over 1,048,576, so the user sees the file-size popup and
			// the event "Fail:File too large" is sent.
			if (data != null && data.Length > SVG_MAX_FILE_BYTES)
			{
				UnityEngine.Debug.Log("SVG import: refused - " + data.Length + " bytes is over the " + SVG_MAX_FILE_BYTES + " byte limit");
				HitSvgImportFunnelEvent("Fail:File too large");
				PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle45"), instance.GetTextValue("PopupContentSvgFileSize"), instance.GetTextValue("ButtonOk"), null, "");
				return;
			}
			// The payload is copied into a local because C# lambdas and iterators cannot capture a
			// ref parameter.
			byte[] payload = data;
			if (MakerAssets.Instance == null)
			{
				// The callback may run on a later frame. Any answer other than Blocked or
				// Unavailable proceeds to the import. This path adds no timeout or loading
				// indicator of its own.
				SvgImportPolicy.CheckWithServer(delegate(SvgAllowanceAnswer answer, string blockedReason)
				{
					if (answer == SvgAllowanceAnswer.Blocked)
					{
						RefuseImportNotAllowed(blockedReason);
					}
					else if (answer == SvgAllowanceAnswer.Unavailable)
					{
						RefuseImportAllowanceUnavailable();
					}
					else
					{
						ImportAndReportOutcome(payload, fileName, aTags, bIsInDrawer);
					}
				});
			}
			else
			{
				MakerAssets.Instance.StartCoroutine(ImportSvgWhileShowingProgress(payload, fileName, aTags, bIsInDrawer));
			}
		}

		/// <summary>
		/// Coroutine path: shows the loading indicator, waits for the allowance answer with a
		/// timeout, then runs the import synchronously inside a try/finally so the indicator is
		/// hidden even if the import throws.
		/// </summary>
		private static IEnumerator ImportSvgWhileShowingProgress(byte[] data, string fileName, string[] aTags, bool bIsInDrawer)
		{
			ShapeManager.Instance.ShowLoadingIndicator();
			// The import below blocks the main thread, so one frame and an end-of-frame wait pass
			// first, giving the indicator a chance to render.
			yield return null;
			yield return new WaitForEndOfFrame();
			bool answered = false;
			// Defaults to Unavailable, so a timeout without a reply ends in the retry popup rather
			// than an import.
			SvgAllowanceAnswer answer = SvgAllowanceAnswer.Unavailable;
			string blockedReason = null;
			SvgImportPolicy.CheckWithServer(delegate(SvgAllowanceAnswer serverAnswer, string serverReason)
			{
				answer = serverAnswer;
				blockedReason = serverReason;
				answered = true;
			});
			float waitedSeconds = 0f;
			// Polls once per frame. Example: at 60 frames per second the loop gives up after about
			// 300 frames.
			while (!answered && waitedSeconds < SVG_ALLOWANCE_REPLY_TIMEOUT_SECONDS)
			{
				waitedSeconds += Time.unscaledDeltaTime;
				yield return null;
			}
			// After a timeout the pending check is abandoned, and answer keeps its Unavailable
			// default.
			if (!answered)
			{
				SvgImportPolicy.AbandonPendingCheck();
				UnityEngine.Debug.Log("SVG import: no allowance answer within " + SVG_ALLOWANCE_REPLY_TIMEOUT_SECONDS + "s");
			}
			if (answer != SvgAllowanceAnswer.Allowed)
			{
				ShapeManager.Instance.HideLoadingIndicator();
				if (answer == SvgAllowanceAnswer.Blocked)
				{
					RefuseImportNotAllowed(blockedReason);
				}
				else
				{
					RefuseImportAllowanceUnavailable();
				}
			}
			else
			{
				// Hiding the indicator in finally keeps it from staying on screen when
				// ImportAndReportOutcome throws.
				try
				{
					ImportAndReportOutcome(data, fileName, aTags, bIsInDrawer);
				}
				finally
				{
					ShapeManager.Instance.HideLoadingIndicator();
				}
			}
		}

		/// <summary>
		/// Server refusal. The log appends the reason only when one was given; the user sees the
		/// import-limit popup.
		/// </summary>
		private static void RefuseImportNotAllowed(string blockedReason)
		{
			LanguageManager instance = LanguageManager.Instance;
			UnityEngine.Debug.Log("SVG import: refused by the server" + ((!string.IsNullOrEmpty(blockedReason)) ? (" - " + blockedReason) : ""));
			HitSvgImportFunnelEvent("Fail:Import limit reached");
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitleSvgLimit"), instance.GetTextValue("PopupContentSvgLimit"), instance.GetTextValue("ButtonOk"), null, "");
		}

		/// <summary>
		/// Neither allowed nor blocked, which covers a timeout or an unreachable server. The user
		/// is asked to try again.
		/// </summary>
		private static void RefuseImportAllowanceUnavailable()
		{
			LanguageManager instance = LanguageManager.Instance;
			UnityEngine.Debug.Log("SVG import: could not confirm the import allowance - asking the user to retry");
			HitSvgImportFunnelEvent("Fail:No server answer");
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("ConnectionErrorTitle"), instance.GetTextValue("ConnectionErrorTryAgain"), instance.GetTextValue("ButtonOk"), null, "");
		}

		/// <summary>
		/// Judges success by whether the mesh count grew. Example: 10 meshes before and 11 after
		/// means "Success". If ShowSvgImportFailure already sent a specific failure event, nothing
		/// more is sent; a run that adds no mesh and reports nothing is recorded as "Fail:Cannot
		/// Import".
		/// </summary>
		private static void ImportAndReportOutcome(byte[] data, string fileName, string[] aTags, bool bIsInDrawer)
		{
			_svgImportFailureReported = false;
			int shapeCountBefore = MeshManager.Instance.Meshes.Count;
			ImportSvg(ref data, fileName, aTags, bIsInDrawer);
			bool importCreatedAShape = MeshManager.Instance.Meshes.Count > shapeCountBefore;
			if (!_svgImportFailureReported)
			{
				HitSvgImportFunnelEvent(importCreatedAShape ? "Success" : "Fail:Cannot Import");
			}
		}

		/// <summary>
		/// Screens, parses and dispatches one SVG. The temporary root holding the parsed splines is
		/// destroyed on every path that creates it, either at an early return or at the end.
		/// </summary>
		public static void ImportSvg(ref byte[] data, string fileName, string[] aTags, bool bIsInDrawer)
		{
			// The drawer flag is forced to false here, so no branch below adds the shape to the
			// drawer pack or marks the next canvas step as drawn.
			bIsInDrawer = false;
			string xmlData = System.Text.Encoding.Default.GetString(data);
			SvgImportError unsupportedReason;
			string unsupportedDetail;
			// Raster images and colour-traced artwork are refused before any parsing.
			if (TryGetUnsupportedSvgReason(xmlData, out unsupportedReason, out unsupportedDetail))
			{
				ShowSvgImportFailure(unsupportedReason, unsupportedDetail);
				return;
			}
			// A regex count of subpaths. Zero subpaths ends the import before a GameObject is
			// created.
			CountSvgDrawablePieces(xmlData, out var drawableElements, out var drawablePieces);
			if (drawablePieces == 0)
			{
				ShowSvgImportFailure(SvgImportError.NothingDrawable, "no subpaths across " + drawableElements + " drawable element(s)");
				return;
			}
			UnityEngine.Debug.Log("SVG import: " + drawablePieces + " subpath(s) across " + drawableElements + " element(s)");
			GameObject svgRoot = new GameObject(fileName);
			svgRoot.transform.localScale = Vector3.one;
			// The parser component lives on a temporary root. It is told not to build holes; in
			// the merged-solid path holes come from the Clipper union instead.
			RageSvgIn rageSvgIn = svgRoot.AddComponent<RageSvgIn>();
			rageSvgIn.AntialiasWidth = 0f;
			rageSvgIn.CreateHoles = false;
			// When the document has more than one subpath, the parser is kept to minimal vertex
			// density and skips its mesh refresh. The branches that copy a spline's own mesh call
			// RefreshSvgMeshesForFallback first, because those meshes were not built.
			if (SvgContainsCompoundPath(xmlData))
			{
				rageSvgIn.MinVertexDensity = 1;
				rageSvgIn.MaxVertexDensity = 1;
				rageSvgIn.SkipMeshRefresh = true;
			}
			// Detected once for the whole document. One evenodd rule anywhere switches the merged
			// union to EvenOdd for every contour.
			bool useEvenOddFill = SvgUsesEvenOddFill(xmlData);
			bool imported;
			try
			{
				imported = rageSvgIn.ImportData(ref xmlData);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogWarning("SVG import: the parser threw on this file - " + ex);
				ShowSvgImportFailure(SvgImportError.ParserThrew, ex.Message);
				UnityEngine.Object.Destroy(svgRoot);
				return;
			}
			if (imported)
			{
				PopupManager.SetLayer(svgRoot, 1);
				// Keeps only splines with a visible fill or outline. Fully transparent paths
				// produce no shapes.
				RageSpline[] splines = Array.FindAll(svgRoot.GetComponentsInChildren<RageSpline>(), IsSvgSplineRenderable);
				// Each piece kept as a spline is a solid of the editor's depth, as MeshManager extrudes drawn splines (a flat one is deleted).
				foreach (RageSpline spline in splines) { spline.SetExtrustionDepth(MeshManager.Instance.extrudeDepth); if (!rageSvgIn.SkipMeshRefresh) spline.RefreshMesh(); }
				string importUID = SocialManager.Instance.GenerateGUID();
				// With no renderable splines nothing is created and no failure popup appears;
				// ImportAndReportOutcome then records "Fail:Cannot Import".
				if (splines.Length != 0)
				{
					// Dispatch order: a single gradient spline becomes a midpoint-colour solid, a
					// single stroke-only spline becomes a ribbon solid, any other single spline is
					// copied directly, and several splines try the merged solid first and then one
					// shape per subpath.
					if (splines.Length == 1 && splines[0].GetFill() == RageSpline.Fill.Gradient)
					{
						Vector3[] meshVertices;
						int[] meshTriangles;
						Vector2[] meshUVs;
						Color fallbackColor;
						string failureReason;
						if (TryBuildSvgGradientFallback(splines[0], out meshVertices, out meshTriangles, out meshUVs, out fallbackColor, out failureReason))
						{
							UnityEngine.Debug.Log("SVG import: gradient fill converted to its midpoint colour because Shaper does not support gradient materials");
							AddSvgSolidShape(fileName, meshVertices, meshTriangles, meshUVs, fallbackColor, aTags, bIsInDrawer);
						}
						else
						{
							ShowSvgImportFailure(SvgImportError.GradientNotSolid, failureReason);
						}
					}
					else if (splines.Length == 1 && IsSvgStrokeOnly(splines[0]))
					{
						Vector3[] strokeVertices;
						int[] strokeTriangles;
						Vector2[] strokeUVs;
						Color strokeColor;
						string strokeFailureReason;
						if (TryBuildSvgStrokeSolid(splines[0], out strokeVertices, out strokeTriangles, out strokeUVs, out strokeColor, out strokeFailureReason))
						{
							AddSvgSolidShape(fileName, strokeVertices, strokeTriangles, strokeUVs, strokeColor, aTags, bIsInDrawer);
						}
						else
						{
							ShowSvgImportFailure(SvgImportError.StrokeNotSolid, strokeFailureReason);
						}
					}
					else if (splines.Length == 1)
					{
						RageSpline rageSpline = splines[0];
						// The direct copy below reads rageMeshVerts and rageMeshTris, so a refresh
						// skipped during parsing is done now.
						if (rageSvgIn.SkipMeshRefresh)
						{
							RefreshSvgMeshesForFallback(splines);
						}
						// Registered with MeshManager before its geometry is filled in, and saved
						// only after UV generation and the split mesh are done.
						DataModelMesh meshData = new DataModelMesh
						{
							isOnServer = false,
							isInDrawer = bIsInDrawer,
							uniqueID = SocialManager.Instance.GenerateGUID(),
							meshName = fileName,
							isBaseDataLoaded = true,
							modificationDate = DateTime.Now
						};
						// countsAsImport is true, so this single shape counts toward the import
						// allowance.
						StampSvgShapeForShapePack(meshData, importUID, countsAsImport: true);
						StampSvgColorsForShapePack(meshData, rageSpline);
						AddSvgTags(meshData, aTags);
						MeshManager.Instance.AddMeshData(meshData);
						meshData.isFilled = rageSpline.GetFill() != RageSpline.Fill.Hollow;
						meshData.vertexCount = rageSpline.GetVertexCount();
						// Mesh vertices are taken into world space through the spline's transform.
						// The UV array starts zeroed and is filled by UVGeneratingAndMeshShrink.
						meshData.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
						for (int i = 0; i < rageSpline.rageMeshVerts.Length; i++)
						{
							meshData.vertices[i] = rageSpline.transform.TransformPoint(rageSpline.rageMeshVerts[i]);
						}
						meshData.uv = new Vector2[meshData.vertices.Length];
						meshData.triangles = new int[rageSpline.rageMeshTris.Length];
						for (int j = 0; j < rageSpline.rageMeshTris.Length; j++)
						{
							meshData.triangles[j] = rageSpline.rageMeshTris[j];
						}
						RageSplinePoint[] points = rageSpline.spline.points;
						meshData.points = new Vector3[points.Length];
						// Control handles are interleaved two per point: in at 2k, out at 2k+1.
						// Example: point 3 keeps its in handle at index 6 and its out handle at
						// index 7.
						meshData.controls = new Vector3[points.Length * 2];
						meshData.natural = new bool[points.Length];
						for (int k = 0; k < points.Length; k++)
						{
							RageSplinePoint rageSplinePoint = points[k];
							meshData.points[k] = rageSplinePoint.point;
							meshData.controls[k * 2] = rageSplinePoint.inCtrl;
							meshData.controls[k * 2 + 1] = rageSplinePoint.outCtrl;
							meshData.natural[k] = rageSplinePoint.natural;
						}
						// Generates UVs and shrinks the vertices in place. The extrude flag is
						// true because the depth was set from MeshManager when the splines were
						// filtered.
						RuntimeEditor.UVGeneratingAndMeshShrink(ref meshData.vertices, ref meshData.uv, rageSpline.extrudeDepth > 0f);
						meshData.GenerateSmoothSplitMesh();
						meshData.ExtractOutlinePoints();
						meshData.Save();
						if (bIsInDrawer)
						{
							AddSvgShapeToShapePack(meshData.uniqueID);
						}
						MarkNextCanvasStepAsDrawnShape(bIsInDrawer);
						// The shape is placed at the origin and selected, and the spline's fill or
						// outline colour is then applied to it.
						ViewShape viewShape = ShapeManager.Instance.AddAndSelectShape(Vector3.zero, meshData.uniqueID, true, true, false, false, -1f, false, null);
						ApplySvgSplineColors(viewShape, rageSpline);
						ShapeExplorer.Instance.Close();
						LanguageManager instance = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle52"), instance.GetTextValue("PopupContent37"), instance.GetTextValue("ButtonOk"), null, "");
					}
					else
					{
						Vector3[] solidVertices;
						int[] solidTriangles;
						Vector2[] solidUVs;
						Color fillColor;
						string solidFailureReason;
						// Merged solid first. Any failure reason is kept for the log and for the
						// TooManyPieces message.
						if (TryBuildSvgSolid(splines, useEvenOddFill, out solidVertices, out solidTriangles, out solidUVs, out fillColor, out solidFailureReason))
						{
							AddSvgSolidShape(fileName, solidVertices, solidTriangles, solidUVs, fillColor, aTags, bIsInDrawer);
						}
						else
						{
							// Example: 40 splines that cannot merge are over the limit of 32, so
							// the import is refused instead of creating 40 shapes.
							if (splines.Length > SVG_MAX_SEPARATE_SPLINE_FALLBACK)
							{
								ShowSvgImportFailure(SvgImportError.TooManyPieces, solidFailureReason + " - refusing to create " + splines.Length + " separate shapes");
								UnityEngine.Object.Destroy(svgRoot);
								return;
							}
							UnityEngine.Debug.LogWarning("SVG import: " + solidFailureReason + " - falling back to one shape per subpath");
							if (rageSvgIn.SkipMeshRefresh)
							{
								RefreshSvgMeshesForFallback(splines);
							}
							List<RageSpline> orderedSplines = new List<RageSpline>(splines);
							// Sorted by z, largest first. Index 0 is the piece that counts toward
							// the allowance and later becomes the group king.
							orderedSplines.Sort((RageSpline g1, RageSpline g2) => g2.transform.position.z.CompareTo(g1.transform.position.z));
							ShapeManager.Instance.selectedShapes.Clear();
							List<GameObject> pieceObjects = new List<GameObject>();
							List<Bounds> pieceBoundsList = new List<Bounds>(splines.Length);
							Vector3 spawnPosition = Vector3.zero;
							for (int l = 0; l < orderedSplines.Count; l++)
							{
								DataModelMesh pieceMesh = new DataModelMesh
								{
									isOnServer = false,
									uniqueID = SocialManager.Instance.GenerateGUID(),
									meshName = fileName + l,
									isBaseDataLoaded = true,
									modificationDate = DateTime.Now
								};
								// Only the first piece carries the count tag, so a fallback import
								// counts once.
								StampSvgShapeForShapePack(pieceMesh, importUID, l == 0);
								AddSvgTags(pieceMesh, aTags);
								MeshManager.Instance.AddMeshData(pieceMesh);
								RageSpline pieceSpline = orderedSplines[l];
								StampSvgColorsForShapePack(pieceMesh, pieceSpline);
								pieceMesh.isFilled = pieceSpline.GetFill() != RageSpline.Fill.Hollow;
								pieceMesh.vertexCount = pieceSpline.GetVertexCount();
								pieceMesh.vertices = new Vector3[pieceSpline.rageMeshVerts.Length];
								for (int m = 0; m < pieceSpline.rageMeshVerts.Length; m++)
								{
									pieceMesh.vertices[m] = pieceSpline.transform.TransformPoint(pieceSpline.rageMeshVerts[m]);
								}
								pieceMesh.uv = new Vector2[pieceMesh.vertices.Length];
								pieceMesh.triangles = new int[pieceSpline.rageMeshTris.Length];
								for (int n = 0; n < pieceSpline.rageMeshTris.Length; n++)
								{
									pieceMesh.triangles[n] = pieceSpline.rageMeshTris[n];
								}
								RageSplinePoint[] piecePoints = pieceSpline.spline.points;
								pieceMesh.points = new Vector3[piecePoints.Length];
								pieceMesh.controls = new Vector3[piecePoints.Length * 2];
								pieceMesh.natural = new bool[piecePoints.Length];
								for (int pointIndex = 0; pointIndex < piecePoints.Length; pointIndex++)
								{
									RageSplinePoint piecePoint = piecePoints[pointIndex];
									pieceMesh.points[pointIndex] = piecePoint.point;
									pieceMesh.controls[pointIndex * 2] = piecePoint.inCtrl;
									pieceMesh.controls[pointIndex * 2 + 1] = piecePoint.outCtrl;
									pieceMesh.natural[pointIndex] = piecePoint.natural;
								}
								// The bounds returned here drive the relative layout below;
								// vertices and UVs are rewritten in place.
								Bounds meshBounds = RuntimeEditor.UVGeneratingAndMeshShrink(ref pieceMesh.vertices, ref pieceMesh.uv, pieceSpline.extrudeDepth > 0f);
								pieceMesh.GenerateSmoothSplitMesh();
								pieceMesh.ExtractOutlinePoints();
								pieceMesh.Save();
								MarkNextCanvasStepAsDrawnShape(bIsInDrawer);
								ViewShape pieceViewShape = ShapeManager.Instance.AddAndSelectShape(spawnPosition, pieceMesh.uniqueID, true, true, false, false, -1f, false, null);
								// A piece whose view cannot be created is logged and left out.
								// pieceObjects and pieceBoundsList grow together, so their indices
								// stay aligned.
								if (pieceViewShape == null)
								{
									UnityEngine.Debug.LogWarning("SVG import: subpath " + l + " could not be added to the canvas");
								}
								else
								{
									if (bIsInDrawer)
									{
										AddSvgShapeToShapePack(pieceMesh.uniqueID);
									}
									GameObject pieceObject = pieceViewShape.gameObject;
									pieceObjects.Add(pieceObject);
									pieceBoundsList.Add(meshBounds);
									ApplySvgSplineColors(pieceViewShape, pieceSpline);
								}
							}
							if (pieceObjects.Count == 0)
							{
								ShowSvgImportFailure(SvgImportError.NoShapeCreated, "none of the " + splines.Length + " pieces reached the canvas");
								UnityEngine.Object.Destroy(svgRoot);
								return;
							}
							// The union of all piece bounds defines the drawing. drawingSize is
							// its larger side.
							Bounds unionBounds = pieceBoundsList[0];
							for (int boundsIndex = 1; boundsIndex < pieceBoundsList.Count; boundsIndex++)
							{
								unionBounds.Encapsulate(pieceBoundsList[boundsIndex]);
							}
							float drawingSize = Mathf.Max(unionBounds.size.x, unionBounds.size.y);
							for (int pieceIndex = 0; pieceIndex < pieceObjects.Count; pieceIndex++)
							{
								Bounds pieceBounds = pieceBoundsList[pieceIndex];
								// Each piece is scaled by its own larger side over the drawing's,
								// and offset by its centre's distance from the drawing centre,
								// mapped onto a 20-unit span. Example: drawing 10×5 centred at the
								// origin, piece 4×2 centred at (3,1): scale 0.4, offset (6,2).
								// When drawingSize is zero, 0/0 gives NaN and the piece keeps its
								// spawned transform.
								float pieceScale = Mathf.Max(pieceBounds.size.x, pieceBounds.size.y) / drawingSize;
								float offsetX = 20f * ((pieceBounds.center.x - unionBounds.center.x) / drawingSize);
								float offsetY = 20f * (pieceBounds.center.y - unionBounds.center.y) / drawingSize;
								ViewShape pieceShape = pieceObjects[pieceIndex].GetComponent<ViewShape>();
								if (!float.IsNaN(pieceScale))
								{
									// An absolute scale about the spawn point, then a move. With
									// the spawn at zero, the move is exactly the offset.
									pieceShape.Scale(spawnPosition, new Vector3(pieceScale, pieceScale, 1f), absolute: true, ShapeManager.Instance.CurrentTime);
									pieceShape.Move(new Vector3(offsetX, offsetY, 0f) - spawnPosition, ShapeManager.Instance.CurrentTime, true, true);
								}
								// Every piece is moved so its back face lies on z = 0, scaled or
								// not.
								PlaceSvgShapeOnGridPlane(pieceShape);
							}
							// A single piece stays ungrouped. Otherwise all pieces share one new
							// group id, and the first in sorted order is king.
							if (pieceObjects.Count > 1)
							{
								string guid = SocialManager.Instance.GenerateGUID();
								for (int pieceIndex = 0; pieceIndex < pieceObjects.Count; pieceIndex++)
								{
									ViewShape pieceShape = pieceObjects[pieceIndex].GetComponent<ViewShape>();
									pieceShape.dataModelShape.modelBase.groupUID = guid;
									pieceShape.dataModelShape.modelBase.isGroupKing = pieceIndex == 0;
								}
							}
							// The selection is replaced with the new pieces so they can be moved
							// together at once.
							ShapeManager.Instance.selectedShapes.Clear();
							foreach (GameObject selectedPiece in pieceObjects)
							{
								ShapeManager.Instance.selectedShapes.Add(selectedPiece);
							}
							ShapeExplorer.Instance.Close();
							LanguageManager languageManager = LanguageManager.Instance;
							PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle52"), languageManager.GetTextValue("PopupContent37"), languageManager.GetTextValue("ButtonOk"), null, "");
						}
					}
				}
			}
			else
			{
				ShowSvgImportFailure(SvgImportError.ParserRefused, "RageSvgIn.ImportData returned false");
			}
			// Reached by every branch that did not return early. The splines have been copied by
			// now, so the parser's objects can go.
			UnityEngine.Object.Destroy(svgRoot);
		}

		/// <summary>
		/// Two refusals. The first is any raster image, including a data:image URI anywhere in the
		/// text. The second is colour tracing: at least 64 path tags, at least 16 distinct visible
		/// fills, a readable canvas, and one of the first four paths covering the whole canvas. The
		/// out values stay Unknown and null when the method returns false.
		/// </summary>
		private static bool TryGetUnsupportedSvgReason(string xmlData, out SvgImportError code, out string detail)
		{
			code = SvgImportError.Unknown;
			detail = null;
			if (Regex.IsMatch(xmlData, "<image\\b|data:image/", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				code = SvgImportError.RasterImage;
				detail = "the file embeds a raster image";
				return true;
			}
			MatchCollection pathTags = Regex.Matches(xmlData, "<path\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (pathTags.Count < SVG_COLOUR_TRACE_MIN_PATHS)
			{
				return false;
			}
			HashSet<string> visibleFills = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < pathTags.Count; i++)
			{
				string pathTag = pathTags[i].Value;
				string fill = GetSvgAttribute(pathTag, "fill");
				if (string.IsNullOrEmpty(fill))
				{
					// When there is no fill attribute, a fill declaration inside the style
					// attribute is used. A missing style attribute becomes an empty string so the
					// match just fails.
					Match styleFill = Regex.Match(GetSvgAttribute(pathTag, "style") ?? string.Empty, "(?:^|;)\\s*fill\\s*:\\s*(?<value>[^;]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
					if (styleFill.Success)
					{
						fill = styleFill.Groups["value"].Value;
					}
				}
				if (string.IsNullOrEmpty(fill))
				{
					// A path with no fill at all counts as black, the default fill in SVG.
					fill = "#000000";
				}
				fill = fill.Trim();
				// "none" and "transparent" are not visible fills. The set ignores case, but
				// differently written equal colours still count as distinct; "#FFF" and "#ffffff"
				// are two entries.
				if (!fill.Equals("none", StringComparison.OrdinalIgnoreCase) && !fill.Equals("transparent", StringComparison.OrdinalIgnoreCase))
				{
					visibleFills.Add(fill);
				}
			}
			if (visibleFills.Count < SVG_COLOUR_TRACE_MIN_FILLS || !TryGetSvgCanvas(xmlData, out var minX, out var minY, out var width, out var height))
			{
				return false;
			}
			// Only the first four paths are tried as a full-canvas background.
			int pathsToCheck = Math.Min(4, pathTags.Count);
			for (int j = 0; j < pathsToCheck; j++)
			{
				string candidateTag = pathTags[j].Value;
				if (IsFullCanvasSvgPath(GetSvgAttribute(candidateTag, "d"), GetSvgAttribute(candidateTag, "transform"), minX, minY, width, height))
				{
					code = SvgImportError.ColourTrace;
					detail = pathTags.Count + " paths, " + visibleFills.Count + " distinct fills";
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the value of the first quoted attribute with this name, the closing quote
		/// matching the opening one, or null when there is none. The leading \b means a name
		/// preceded by a hyphen, as in data-fill, also matches.
		/// </summary>
		private static string GetSvgAttribute(string tag, string attributeName)
		{
			Match match = Regex.Match(tag, "\\b" + Regex.Escape(attributeName) + "\\s*=\\s*(?<quote>[\"'])(?<value>.*?)\\k<quote>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!match.Success)
			{
				return null;
			}
			return match.Groups["value"].Value;
		}

		/// <summary>
		/// Canvas from the viewBox when it has four numbers with a positive width and height;
		/// otherwise from the width and height attributes. The out values can be partly set when
		/// the method returns false.
		/// </summary>
		private static bool TryGetSvgCanvas(string xmlData, out double minX, out double minY, out double width, out double height)
		{
			minX = 0.0;
			minY = 0.0;
			width = 0.0;
			height = 0.0;
			Match match = Regex.Match(xmlData, "<svg\\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!match.Success)
			{
				return false;
			}
			string svgTag = match.Value;
			List<double> viewBox = ParseSvgNumbers(GetSvgAttribute(svgTag, "viewBox"));
			if (viewBox.Count >= 4 && viewBox[2] > 0.0 && viewBox[3] > 0.0)
			{
				minX = viewBox[0];
				minY = viewBox[1];
				width = viewBox[2];
				height = viewBox[3];
				return true;
			}
			// Units are ignored: "100px" reads as 100 and "50%" as 50.
			return TryParseSvgLength(GetSvgAttribute(svgTag, "width"), out width) && TryParseSvgLength(GetSvgAttribute(svgTag, "height"), out height) && width > 0.0 && height > 0.0;
		}

		/// <summary>
		/// Parses the first number in the text with the invariant culture. Example: "12.5mm" gives
		/// 12.5; text with no digits gives false.
		/// </summary>
		private static bool TryParseSvgLength(string value, out double result)
		{
			result = 0.0;
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}
			Match match = Regex.Match(value, "[-+]?(?:\\d+\\.?\\d*|\\.\\d+)(?:[eE][-+]?\\d+)?");
			return match.Success && double.TryParse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// Pulls every number out of a string, separated by spaces, commas or signs. Example: "0 0
		/// 100 50" gives four values, "10-5" gives 10 and -5, and "1e3" gives 1000. The result is
		/// empty for null or empty input.
		/// </summary>
		private static List<double> ParseSvgNumbers(string value)
		{
			List<double> numbers = new List<double>();
			if (string.IsNullOrEmpty(value))
			{
				return numbers;
			}
			MatchCollection matches = Regex.Matches(value, "[-+]?(?:\\d+\\.?\\d*|\\.\\d+)(?:[eE][-+]?\\d+)?");
			for (int i = 0; i < matches.Count; i++)
			{
				if (double.TryParse(matches[i].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
				{
					numbers.Add(result);
				}
			}
			return numbers;
		}

		/// <summary>
		/// True when a short, closed, straight-edged path traces the canvas outline. Its bounding
		/// box must match the canvas within tolerance, and every point must lie on one of the four
		/// canvas edges.
		/// </summary>
		private static bool IsFullCanvasSvgPath(string pathData, string transform, double minX, double minY, double width, double height)
		{
			// Paths longer than 1024 characters, paths with no close command, and paths using arc,
			// horizontal, vertical or quadratic/smooth commands are rejected at once. Every
			// remaining number pair is read as an absolute point.
			if (string.IsNullOrEmpty(pathData) || pathData.Length > 1024 || (pathData.IndexOf('z') < 0 && pathData.IndexOf('Z') < 0) || Regex.IsMatch(pathData, "[AaHhQqSsTtVv]"))
			{
				return false;
			}
			if (!string.IsNullOrWhiteSpace(transform) && !Regex.IsMatch(transform, "^\\s*translate\\(\\s*0(?:\\.0+)?(?:\\s*,\\s*|\\s+)0(?:\\.0+)?\\s*\\)\\s*$", RegexOptions.IgnoreCase))
			{
				return false;
			}
			List<double> numbers = ParseSvgNumbers(pathData);
			// At least four points are needed, and an odd number count means the pairs would not
			// line up.
			if (numbers.Count < 8 || (numbers.Count & 1) != 0)
			{
				return false;
			}
			double pathMinX = double.MaxValue;
			double pathMinY = double.MaxValue;
			double pathMaxX = double.MinValue;
			double pathMaxY = double.MinValue;
			for (int i = 0; i < numbers.Count; i += 2)
			{
				pathMinX = Math.Min(pathMinX, numbers[i]);
				pathMaxX = Math.Max(pathMaxX, numbers[i]);
				pathMinY = Math.Min(pathMinY, numbers[i + 1]);
				pathMaxY = Math.Max(pathMaxY, numbers[i + 1]);
			}
			double canvasMaxX = minX + width;
			double canvasMaxY = minY + height;
			// The tolerance is 0.5% of the larger canvas side. Example: on an 800×600 canvas it is
			// 4 units.
			double tolerance = Math.Max(width, height) * 0.005;
			if (Math.Abs(pathMinX - minX) > tolerance || Math.Abs(pathMaxX - canvasMaxX) > tolerance || Math.Abs(pathMinY - minY) > tolerance || Math.Abs(pathMaxY - canvasMaxY) > tolerance)
			{
				return false;
			}
			// Checking each point keeps out shapes that merely touch all four edges, such as a
			// diamond whose corners sit at the midpoints of the edges.
			for (int j = 0; j < numbers.Count; j += 2)
			{
				double pointX = numbers[j];
				double pointY = numbers[j + 1];
				if (!(Math.Abs(pointX - minX) <= tolerance || Math.Abs(pointX - canvasMaxX) <= tolerance || Math.Abs(pointY - minY) <= tolerance || Math.Abs(pointY - canvasMaxY) <= tolerance))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Strips comments and defs blocks first, so reusable definitions are not counted. Each
		/// basic shape element or use counts as one subpath; each path with a d attribute counts as
		/// one element and adds one subpath per M or m. Example: d="M0 0L1 1ZM2 2L3 3Z" adds 2.
		/// </summary>
		private static void CountSvgDrawablePieces(string xmlData, out int elementCount, out int subpathCount)
		{
			string drawnXml = Regex.Replace(xmlData, "<!--.*?-->", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			drawnXml = Regex.Replace(drawnXml, "<defs\\b.*?</defs\\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			elementCount = Regex.Matches(drawnXml, "<(?:rect|circle|ellipse|line|polyline|polygon|use)\\b", RegexOptions.IgnoreCase | RegexOptions.Singleline).Count;
			subpathCount = elementCount;
			foreach (Match pathMatch in Regex.Matches(drawnXml, "<path\\b[^>]*\\bd\\s*=\\s*(?<quote>[\"'])(?<data>.*?)\\k<quote>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
			{
				elementCount++;
				string pathData = pathMatch.Groups["data"].Value;
				for (int i = 0; i < pathData.Length; i++)
				{
					if (pathData[i] == 'M' || pathData[i] == 'm')
					{
						subpathCount++;
					}
				}
			}
		}

		/// <summary>
		/// True as soon as the M/m count across all paths exceeds one, so two simple paths qualify
		/// as well as one compound path. Comments and defs are not stripped here.
		/// </summary>
		private static bool SvgContainsCompoundPath(string xmlData)
		{
			MatchCollection pathMatches = Regex.Matches(xmlData, "<path\\b[^>]*\\bd\\s*=\\s*(?<quote>[\"'])(?<data>.*?)\\k<quote>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			int subpathCount = 0;
			foreach (Match pathMatch in pathMatches)
			{
				string pathData = pathMatch.Groups["data"].Value;
				for (int i = 0; i < pathData.Length; i++)
				{
					if (pathData[i] == 'M' || pathData[i] == 'm')
					{
						subpathCount++;
						if (subpathCount > 1)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Matches evenodd written either as an attribute or as a CSS declaration, anywhere in the
		/// document.
		/// </summary>
		private static bool SvgUsesEvenOddFill(string xmlData)
		{
			if (!Regex.IsMatch(xmlData, "fill-rule\\s*=\\s*[\"']\\s*evenodd\\s*[\"']", RegexOptions.IgnoreCase))
			{
				return Regex.IsMatch(xmlData, "fill-rule\\s*:\\s*evenodd\\b", RegexOptions.IgnoreCase);
			}
			return true;
		}

		/// <summary>
		/// The merged-solid pipeline. The colour check runs first because it can refuse without
		/// touching geometry. Normalising comes before simplifying because the simplify tolerance
		/// and the minimum area are in unit-box units. The Clipper union then settles overlaps and
		/// holes before the mesh is built.
		/// </summary>
		private static bool TryBuildSvgSolid(RageSpline[] splines, bool useEvenOddFill, out Vector3[] meshVertices, out int[] meshTriangles, out Vector2[] meshUVs, out Color fillColor, out string failureReason)
		{
			meshVertices = null;
			meshTriangles = null;
			meshUVs = null;
			fillColor = Color.white;
			failureReason = null;
			if (!TryGetSvgSolidFillColor(splines, out fillColor, out failureReason))
			{
				return false;
			}
			List<SvgContour> contours = FlattenSvgContours(splines);
			if (contours.Count == 0)
			{
				failureReason = "no usable contours";
				return false;
			}
			NormaliseSvgContours(contours);
			SimplifySvgContours(contours);
			if (contours.Count == 0)
			{
				failureReason = "contours collapsed while simplifying";
				return false;
			}
			if (!ResolveSvgFillContours(contours, useEvenOddFill, out failureReason))
			{
				return false;
			}
			return TryBuildSvgMesh(contours, out meshVertices, out meshTriangles, out meshUVs, out failureReason);
		}

		/// <summary>
		/// The same pipeline for one gradient spline, always with NonZero filling, and coloured
		/// halfway between the two gradient colours.
		/// </summary>
		private static bool TryBuildSvgGradientFallback(RageSpline spline, out Vector3[] meshVertices, out int[] meshTriangles, out Vector2[] meshUVs, out Color fallbackColor, out string failureReason)
		{
			meshVertices = null;
			meshTriangles = null;
			meshUVs = null;
			fallbackColor = Color.white;
			failureReason = null;
			if (spline == null || spline.GetFill() != RageSpline.Fill.Gradient)
			{
				failureReason = "no gradient fill was found";
				return false;
			}
			List<SvgContour> contours = FlattenSvgContours(new RageSpline[1] { spline });
			if (contours.Count == 0)
			{
				failureReason = "the gradient path has no usable contour";
				return false;
			}
			NormaliseSvgContours(contours);
			SimplifySvgContours(contours);
			if (contours.Count == 0)
			{
				failureReason = "the gradient contour collapsed while simplifying";
				return false;
			}
			if (!ResolveSvgFillContours(contours, useEvenOddFill: false, out failureReason))
			{
				return false;
			}
			fallbackColor = Color.Lerp(spline.GetFillColor1(), spline.GetFillColor2(), 0.5f);
			return TryBuildSvgMesh(contours, out meshVertices, out meshTriangles, out meshUVs, out failureReason);
		}

		/// <summary>
		/// Turns a stroke-only spline into a filled ribbon. The centre line is sampled in world
		/// space, offset with Clipper into a closed band, and sent through the contour pipeline
		/// with the outline colour.
		/// </summary>
		private static bool TryBuildSvgStrokeSolid(RageSpline spline, out Vector3[] meshVertices, out int[] meshTriangles, out Vector2[] meshUVs, out Color strokeColor, out string failureReason)
		{
			meshVertices = null;
			meshTriangles = null;
			meshUVs = null;
			strokeColor = Color.white;
			failureReason = null;
			if (!IsSvgStrokeOnly(spline) || spline.spline == null || spline.spline.points == null)
			{
				failureReason = "no visible stroke was found";
				return false;
			}
			int pointCount = spline.spline.points.Length;
			bool isClosed = spline.GetOutline() == RageSpline.Outline.Closed;
			// Sampling density depends on the point count: under 30 points gives 8 samples each,
			// 30 to 99 gives 2, and 100 or more gives 1. The total is clamped between 2 (3 for a
			// closed outline) and 4096. Example: 20 points give 160 samples; 5000 points give
			// 4096.
			int samplesPerPoint = ((pointCount >= 100) ? 1 : ((pointCount >= 30) ? 2 : 8));
			int sampleCount = Mathf.Clamp(pointCount * samplesPerPoint, isClosed ? 3 : 2, 4096);
			Path64 centreLine = new Path64(sampleCount);
			for (int i = 0; i < sampleCount; i++)
			{
				// A closed outline samples t = i/n so the last sample does not repeat the start;
				// an open one samples t = i/(n-1) so t reaches 1 at the end.
				float t = (isClosed ? ((float)i / (float)sampleCount) : ((float)i / (float)(sampleCount - 1)));
				Vector3 worldPoint = spline.transform.TransformPoint(spline.spline.GetPoint(t));
				// Converted to Clipper integers at one million per unit. Consecutive samples that
				// round to the same point are kept once.
				Point64 point = new Point64((long)Math.Round((double)(worldPoint.x * 1000000f)), (long)Math.Round((double)(worldPoint.y * 1000000f)));
				if (centreLine.Count == 0 || centreLine[centreLine.Count - 1] != point)
				{
					centreLine.Add(point);
				}
			}
			if (centreLine.Count < (isClosed ? 3 : 2))
			{
				failureReason = "the stroke collapsed while sampling";
				return false;
			}
			float scaleX = spline.transform.TransformVector(Vector3.right).magnitude;
			float scaleY = spline.transform.TransformVector(Vector3.up).magnitude;
			// The world-space stroke width comes from the outline width times the larger axis
			// scale of the transform. The offset pushes the ribbon this far to each side of the
			// centre line.
			double offsetDelta = spline.GetOutlineWidth() * Mathf.Max(scaleX, scaleY) * 1000000f;
			// A delta below one Clipper unit is under a millionth of a world unit.
			if (offsetDelta < 1.0)
			{
				failureReason = "the stroke is too thin to import";
				return false;
			}
			// The miter limit is 2, and the arc tolerance is 0.25% of delta, at least one unit.
			// Example: an outline width of 0.5 at scale 1 gives delta 500000 and an arc tolerance
			// of 1250 units, which is 0.00125 in world space.
			ClipperOffset clipperOffset = new ClipperOffset(2.0, Math.Max(1.0, offsetDelta * 0.0025));
			// Round joins everywhere. A closed outline is offset on both sides, giving an outer
			// ring and an inner ring; an open one gets round end caps.
			clipperOffset.AddPath(centreLine, JoinType.Round, isClosed ? EndType.Joined : EndType.Round);
			Paths64 ribbonPaths = new Paths64();
			clipperOffset.Execute(offsetDelta, ribbonPaths);
			if (ribbonPaths.Count == 0)
			{
				failureReason = "the stroke produced no filled ribbon";
				return false;
			}
			float clipperToWorld = 1E-06f;
			List<SvgContour> contours = new List<SvgContour>(ribbonPaths.Count);
			for (int j = 0; j < ribbonPaths.Count; j++)
			{
				Path64 path = ribbonPaths[j];
				if (path.Count >= 3)
				{
					List<Vector3> ribbonPoints = new List<Vector3>(path.Count);
					for (int k = 0; k < path.Count; k++)
					{
						Point64 clipperPoint = path[k];
						ribbonPoints.Add(new Vector3((float)clipperPoint.X * clipperToWorld, (float)clipperPoint.Y * clipperToWorld, 0f));
					}
					contours.Add(new SvgContour
					{
						points = ribbonPoints
					});
				}
			}
			if (contours.Count == 0)
			{
				failureReason = "the stroke ribbon collapsed while cleaning";
				return false;
			}
			NormaliseSvgContours(contours);
			SimplifySvgContours(contours);
			if (contours.Count == 0)
			{
				failureReason = "the stroke ribbon collapsed while simplifying";
				return false;
			}
			// The NonZero union merges ribbon parts that overlap; the inner ring of a closed
			// stroke comes back as a hole.
			if (!ResolveSvgFillContours(contours, useEvenOddFill: false, out failureReason))
			{
				return false;
			}
			strokeColor = spline.GetOutlineColor1();
			return TryBuildSvgMesh(contours, out meshVertices, out meshTriangles, out meshUVs, out failureReason);
		}

		/// <summary>
		/// Builds the extruded mesh from resolved contours. Each non-hole contour is triangulated
		/// with the holes whose parent index points at it, then capped front and back and walled. A
		/// hole whose parent is -1 is never attached. Any solid that cannot be triangulated fails
		/// the whole build.
		/// </summary>
		private static bool TryBuildSvgMesh(List<SvgContour> contours, out Vector3[] meshVertices, out int[] meshTriangles, out Vector2[] meshUVs, out string failureReason)
		{
			meshVertices = null;
			meshTriangles = null;
			meshUVs = null;
			failureReason = null;
			int pointCount = 0;
			for (int i = 0; i < contours.Count; i++)
			{
				pointCount += contours[i].points.Count;
			}
			if (pointCount > SVG_MAX_CONTOUR_POINTS)
			{
				failureReason = pointCount + " resolved contour points is over the mesh budget";
				return false;
			}
			// The solid is centred on z = 0 and spans -halfDepth to +halfDepth. Example: an
			// extrude depth of 0.2 gives ±0.1. Without a MeshManager the depth used is 0.02.
			float halfDepth = 0.5f * ((MeshManager.Instance != null) ? MeshManager.Instance.extrudeDepth : 0.02f);
			List<Vector3> vertices = new List<Vector3>(pointCount * 4);
			List<int> triangles = new List<int>(pointCount * 12);
			// Indexed by the parent's position in contours, so the holes of contour k are found in
			// holesByParent[k].
			List<SvgContour>[] holesByParent = new List<SvgContour>[contours.Count];
			for (int j = 0; j < contours.Count; j++)
			{
				SvgContour svgContour = contours[j];
				if (svgContour.isHole && svgContour.parent >= 0)
				{
					if (holesByParent[svgContour.parent] == null)
					{
						holesByParent[svgContour.parent] = new List<SvgContour>();
					}
					holesByParent[svgContour.parent].Add(svgContour);
				}
			}
			int solidCount = 0;
			int holeCount = 0;
			for (int k = 0; k < contours.Count; k++)
			{
				if (!contours[k].isHole)
				{
					List<SvgContour> holes = holesByParent[k];
					if (!AppendSvgSolid(contours[k], holes, halfDepth, vertices, triangles))
					{
						failureReason = "solid contour " + k + " could not be triangulated";
						return false;
					}
					solidCount++;
					holeCount += ((holes != null) ? holes.Count : 0);
				}
			}
			// Only reachable when every contour is a hole, since a solid that fails to append
			// returns earlier.
			if (vertices.Count == 0)
			{
				failureReason = "none of the " + contours.Count + " contours could be triangulated";
				return false;
			}
			if (vertices.Count > SVG_MAX_MESH_VERTICES)
			{
				failureReason = vertices.Count + " vertices is over the runtime mesh budget";
				return false;
			}
			if (triangles.Count / 3 > SVG_MAX_MESH_TRIANGLES)
			{
				failureReason = triangles.Count / 3 + " triangles is over the runtime mesh budget";
				return false;
			}
			meshVertices = vertices.ToArray();
			meshTriangles = triangles.ToArray();
			// Planar UVs: adding 0.5 maps the normalised x and y range of -0.5 to 0.5 onto 0 to 1.
			meshUVs = new Vector2[meshVertices.Length];
			for (int l = 0; l < meshVertices.Length; l++)
			{
				meshUVs[l] = new Vector2(meshVertices[l].x + 0.5f, meshVertices[l].y + 0.5f);
			}
			UnityEngine.Debug.Log("SVG import: " + contours.Count + " contours resolved to " + solidCount + " solid area(s) and " + holeCount + " hole(s), " + meshVertices.Length + " verts");
			return true;
		}

		/// <summary>
		/// Samples each spline as a closed loop in world space with z dropped; t runs from 0 up to
		/// but not including 1. Splines with fewer than 3 points, or missing data, give no contour.
		/// Density is 4 samples per point under 30 points, 2 from 30 to 99, and 1 from 100 up.
		/// Example: 10 points give 40 samples at t = j/40.
		/// </summary>
		private static List<SvgContour> FlattenSvgContours(RageSpline[] splines)
		{
			List<SvgContour> contours = new List<SvgContour>(splines.Length);
			for (int i = 0; i < splines.Length; i++)
			{
				RageSpline rageSpline = splines[i];
				if (rageSpline == null || rageSpline.spline == null || rageSpline.spline.points == null)
				{
					continue;
				}
				int pointCount = rageSpline.spline.points.Length;
				if (pointCount >= 3)
				{
					int samplesPerPoint = ((pointCount >= 100) ? 1 : ((pointCount < 30) ? 4 : 2));
					int sampleCount = pointCount * samplesPerPoint;
					List<Vector3> samples = new List<Vector3>(sampleCount);
					for (int j = 0; j < sampleCount; j++)
					{
						Vector3 worldPoint = rageSpline.transform.TransformPoint(rageSpline.spline.GetPoint((float)j / (float)sampleCount));
						samples.Add(new Vector3(worldPoint.x, worldPoint.y, 0f));
					}
					contours.Add(new SvgContour
					{
						points = samples
					});
				}
			}
			return contours;
		}

		/// <summary>
		/// Moves every contour by one shared bounding box so its centre sits at the origin and its
		/// larger side has length 1. Example: bounds x 0 to 200 and y 0 to 100 give centre (100,50)
		/// and scale 0.005, so points fall in [-0.5,0.5]×[-0.25,0.25].
		/// </summary>
		private static void NormaliseSvgContours(List<SvgContour> contours)
		{
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			for (int i = 0; i < contours.Count; i++)
			{
				for (int j = 0; j < contours[i].points.Count; j++)
				{
					Vector3 point = contours[i].points[j];
					if (point.x < minX)
					{
						minX = point.x;
					}
					if (point.x > maxX)
					{
						maxX = point.x;
					}
					if (point.y < minY)
					{
						minY = point.y;
					}
					if (point.y > maxY)
					{
						maxY = point.y;
					}
				}
			}
			float scale = 1f / Mathf.Max(maxX - minX, maxY - minY);
			// When every point is the same, the extent is zero and 1/0 is infinity, so the scale
			// falls back to 1.
			if (float.IsNaN(scale) || float.IsInfinity(scale))
			{
				scale = 1f;
			}
			float centreX = 0.5f * (minX + maxX);
			float centreY = 0.5f * (minY + maxY);
			for (int k = 0; k < contours.Count; k++)
			{
				List<Vector3> points = contours[k].points;
				for (int l = 0; l < points.Count; l++)
				{
					points[l] = new Vector3((points[l].x - centreX) * scale, (points[l].y - centreY) * scale, 0f);
				}
			}
		}

		/// <summary>
		/// Each round simplifies from the original points, not from the previous round's output,
		/// with the tolerance doubled each time, until the total is within 6000 points or after 10
		/// doublings (0.0004 × 1024, about 0.41). Contours left with fewer than 3 points or with
		/// almost no area are then removed.
		/// </summary>
		private static void SimplifySvgContours(List<SvgContour> contours)
		{
			List<List<Vector3>> originalPoints = new List<List<Vector3>>(contours.Count);
			for (int i = 0; i < contours.Count; i++)
			{
				originalPoints.Add(contours[i].points);
			}
			float tolerance = 0.0004f;
			int doublings = 0;
			while (true)
			{
				int totalPoints = 0;
				for (int j = 0; j < contours.Count; j++)
				{
					contours[j].points = SimplifySvgContour(originalPoints[j], tolerance);
					totalPoints += contours[j].points.Count;
				}
				if (totalPoints <= SVG_MAX_CONTOUR_POINTS || doublings >= 10)
				{
					break;
				}
				tolerance *= 2f;
				doublings++;
			}
			// Walks backwards so RemoveAt does not shift contours not yet checked.
			for (int contourIndex = contours.Count - 1; contourIndex >= 0; contourIndex--)
			{
				if (contours[contourIndex].points.Count < 3 || Mathf.Abs(SignedSvgArea(contours[contourIndex].points)) < SVG_MIN_CONTOUR_AREA)
				{
					contours.RemoveAt(contourIndex);
				}
			}
		}

		/// <summary>
		/// Simplifies a closed loop by splitting it at the point farthest from point 0, simplifying
		/// the two open halves, and joining them. Contours under 4 points are copied unchanged.
		/// </summary>
		private static List<Vector3> SimplifySvgContour(List<Vector3> points, float tolerance)
		{
			int count = points.Count;
			if (count < 4)
			{
				return new List<Vector3>(points);
			}
			int farIndex = 1;
			float farSqrDistance = 0f;
			for (int i = 1; i < count; i++)
			{
				float sqrMagnitude = (points[i] - points[0]).sqrMagnitude;
				if (sqrMagnitude > farSqrDistance)
				{
					farSqrDistance = sqrMagnitude;
					farIndex = i;
				}
			}
			// Both halves include the far point, and the second half ends by returning to point 0,
			// so the seam points exist in both halves.
			List<Vector3> firstHalf = points.GetRange(0, farIndex + 1);
			List<Vector3> secondHalf = points.GetRange(farIndex, count - farIndex);
			secondHalf.Add(points[0]);
			firstHalf = SimplifyOpenSvgContour(firstHalf, tolerance);
			secondHalf = SimplifyOpenSvgContour(secondHalf, tolerance);
			List<Vector3> simplified = new List<Vector3>(firstHalf.Count + secondHalf.Count - 2);
			simplified.AddRange(firstHalf);
			// The first and last points of the second half are the far point and point 0, already
			// present from the first half, so they are skipped.
			for (int j = 1; j < secondHalf.Count - 1; j++)
			{
				simplified.Add(secondHalf[j]);
			}
			// If simplification leaves fewer than 3 points, three evenly spaced originals are
			// taken instead. Example: 30 points give indices 0, 10 and 20.
			if (simplified.Count < 3)
			{
				simplified.Clear();
				simplified.Add(points[0]);
				simplified.Add(points[count / 3]);
				simplified.Add(points[2 * count / 3]);
			}
			return simplified;
		}

		/// <summary>
		/// Iterative Douglas–Peucker with an explicit stack of (start, end) pairs. Each span keeps
		/// its farthest interior point when that point is at least tolerance away from the chord,
		/// then both sub-spans are pushed. The endpoints are always kept.
		/// </summary>
		private static List<Vector3> SimplifyOpenSvgContour(List<Vector3> points, float tolerance)
		{
			int count = points.Count;
			if (count < 3)
			{
				return new List<Vector3>(points);
			}
			bool[] keep = new bool[count];
			keep[0] = true;
			keep[count - 1] = true;
			float sqrTolerance = tolerance * tolerance;
			Stack<int> stack = new Stack<int>();
			stack.Push(0);
			stack.Push(count - 1);
			while (stack.Count > 0)
			{
				// Pairs are pushed start then end, so they pop end first.
				int end = stack.Pop();
				int start = stack.Pop();
				if (end <= start + 1)
				{
					continue;
				}
				float maxSqrDistance = 0f;
				int farIndex = -1;
				for (int i = start + 1; i < end; i++)
				{
					float sqrDistance = SqrDistanceToSvgSegment(points[i], points[start], points[end]);
					// Written as a negated comparison so that a NaN distance counts as the
					// farthest and is then kept.
					if (!(sqrDistance <= maxSqrDistance))
					{
						maxSqrDistance = sqrDistance;
						farIndex = i;
					}
				}
				if (farIndex >= 0 && !(maxSqrDistance < sqrTolerance))
				{
					keep[farIndex] = true;
					stack.Push(start);
					stack.Push(farIndex);
					stack.Push(farIndex);
					stack.Push(end);
				}
			}
			List<Vector3> kept = new List<Vector3>(count);
			for (int j = 0; j < count; j++)
			{
				if (!keep[j])
				{
					continue;
				}
				// Consecutive kept points less than 1E-05 apart (squared, 1E-10) are reduced to
				// one.
				if (kept.Count > 0 && (points[j] - kept[kept.Count - 1]).sqrMagnitude < 1E-10f)
				{
					continue;
				}
				kept.Add(points[j]);
			}
			return kept;
		}

		/// <summary>
		/// Squared distance from a point to a segment, with the projection clamped to the segment.
		/// Example: point (1,1), segment (0,0) to (2,0): t = 0.5, result 1. A segment shorter than
		/// 1E-06 is treated as its start point.
		/// </summary>
		private static float SqrDistanceToSvgSegment(Vector3 point, Vector3 start, Vector3 end)
		{
			float segmentX = end.x - start.x;
			float segmentY = end.y - start.y;
			float relativeX = point.x - start.x;
			float relativeY = point.y - start.y;
			float segmentSqrLength = segmentX * segmentX + segmentY * segmentY;
			if (segmentSqrLength < 1E-12f)
			{
				return relativeX * relativeX + relativeY * relativeY;
			}
			float t = Mathf.Clamp01((relativeX * segmentX + relativeY * segmentY) / segmentSqrLength);
			float dx = relativeX - t * segmentX;
			float dy = relativeY - t * segmentY;
			return dx * dx + dy * dy;
		}

		/// <summary>
		/// Every non-null spline must have a solid fill and no outline, or the merge is refused.
		/// The first colour found is the result. Any channel differing by more than 1/255 from it
		/// marks the set as mixed. Mixed colours fail when there are 32 or fewer splines, so they
		/// become separate pieces; above 32 they merge in the first colour. Example: 40 splines in
		/// three colours give one solid in the first colour.
		/// </summary>
		private static bool TryGetSvgSolidFillColor(RageSpline[] splines, out Color fillColor, out string failureReason)
		{
			fillColor = Color.white;
			failureReason = null;
			bool foundFill = false;
			bool hasMixedColours = false;
			for (int i = 0; i < splines.Length; i++)
			{
				RageSpline rageSpline = splines[i];
				if (rageSpline == null)
				{
					continue;
				}
				if (rageSpline.GetFill() != RageSpline.Fill.Solid || rageSpline.GetOutline() != RageSpline.Outline.None)
				{
					failureReason = "mixed fills, gradients, or outlines must remain separate shapes";
					return false;
				}
				Color splineColor = rageSpline.GetFillColor1();
				if (!foundFill)
				{
					fillColor = splineColor;
					foundFill = true;
				}
				else if (Mathf.Abs(splineColor.r - fillColor.r) > 1f / 255f || Mathf.Abs(splineColor.g - fillColor.g) > 1f / 255f || Mathf.Abs(splineColor.b - fillColor.b) > 1f / 255f || Mathf.Abs(splineColor.a - fillColor.a) > 1f / 255f)
				{
					hasMixedColours = true;
				}
			}
			if (!foundFill)
			{
				failureReason = "no solid fill was found";
				return false;
			}
			if (hasMixedColours)
			{
				if (splines.Length <= SVG_MAX_SEPARATE_SPLINE_FALLBACK)
				{
					failureReason = "multiple fill colours must remain separate grouped parts";
					return false;
				}
				UnityEngine.Debug.Log("SVG import: multiple fill colours combined using the first fill colour");
			}
			return true;
		}

		/// <summary>
		/// Rebuilds meshes the parser skipped, with five vertices per control point and at least 3.
		/// Example: 8 points give 40 vertices.
		/// </summary>
		private static void RefreshSvgMeshesForFallback(RageSpline[] splines)
		{
			for (int i = 0; i < splines.Length; i++)
			{
				RageSpline rageSpline = splines[i];
				if (!(rageSpline == null))
				{
					rageSpline.SetVertexCount(Mathf.Max(3, rageSpline.GetPointCount() * 5));
					rageSpline.RefreshMeshInEditor();
				}
			}
		}

		private static bool IsSvgSplineRenderable(RageSpline spline)
		{
			if (spline == null)
			{
				return false;
			}
			// The alpha threshold 0.003921569 is 1/255, so alpha at or below one 8-bit step counts
			// as invisible. A gradient is visible if either of its colours is.
			bool fillVisible = spline.GetFill() switch
			{
				RageSpline.Fill.Solid => spline.GetFillColor1().a > 0.003921569f, 
				RageSpline.Fill.Hollow => false, 
				_ => spline.GetFillColor1().a > 0.003921569f || spline.GetFillColor2().a > 0.003921569f, 
			};
			// An outline is visible only with a width above 1E-05 and a visible outline colour.
			return fillVisible | (spline.GetOutline() != RageSpline.Outline.None && spline.GetOutlineWidth() > 1E-05f && spline.GetOutlineColor1().a > 0.003921569f);
		}

		/// <summary>
		/// A hollow spline whose outline is wide and opaque enough to show; this selects the
		/// stroke-ribbon path.
		/// </summary>
		private static bool IsSvgStrokeOnly(RageSpline spline)
		{
			if (spline != null && spline.GetFill() == RageSpline.Fill.Hollow && spline.GetOutline() != RageSpline.Outline.None && spline.GetOutlineWidth() > 1E-05f)
			{
				return spline.GetOutlineColor1().a > 0.003921569f;
			}
			return false;
		}

		/// <summary>
		/// Sets matcap 0, the primary colour and the optional second colour at the current time,
		/// then evaluates the shape so the change shows at once.
		/// </summary>
		private static void ApplySvgShapeColor(ViewShape viewShape, Color color, Color? secondaryColor = null)
		{
			if (!(viewShape == null))
			{
				float currentTime = ShapeManager.Instance.CurrentTime;
				viewShape.SetMatcap(0, currentTime);
				viewShape.SetColor("_Color", color, currentTime);
				if (secondaryColor.HasValue)
				{
					viewShape.SetColor("_Color2", secondaryColor.Value, currentTime);
				}
				viewShape.EvaluateShape(currentTime);
			}
		}

		/// <summary>
		/// The primary colour is the fill colour, or the outline colour for a hollow spline. A
		/// second colour is passed only for fills that are neither solid nor hollow.
		/// </summary>
		private static void ApplySvgSplineColors(ViewShape viewShape, RageSpline spline)
		{
			if (!(viewShape == null) && !(spline == null))
			{
				Color svgSplineIconColor = GetSvgSplineIconColor(spline);
				Color? secondaryColor = ((spline.GetFill() == RageSpline.Fill.Solid || spline.GetFill() == RageSpline.Fill.Hollow) ? ((Color?)null) : new Color?(spline.GetFillColor2()));
				ApplySvgShapeColor(viewShape, svgSplineIconColor, secondaryColor);
			}
		}

		/// <summary>
		/// Converts contours to Clipper integer paths, cleans them, and unions them with the chosen
		/// fill rule into a polygon tree. The tree is then flattened into contours with isHole and
		/// parent set, replacing the list's contents in place.
		/// </summary>
		private static bool ResolveSvgFillContours(List<SvgContour> contours, bool useEvenOddFill, out string failureReason)
		{
			failureReason = null;
			Paths64 subjects = new Paths64(contours.Count);
			for (int i = 0; i < contours.Count; i++)
			{
				List<Vector3> points = contours[i].points;
				Path64 path = new Path64(points.Count);
				for (int j = 0; j < points.Count; j++)
				{
					Point64 pt = new Point64((long)Math.Round((double)(points[j].x * 1000000f)), (long)Math.Round((double)(points[j].y * 1000000f)));
					// Consecutive points that round to the same integer point are kept once.
					if (path.Count <= 0 || !(path[path.Count - 1] == pt))
					{
						path.Add(pt);
					}
				}
				// A closing point equal to the first is dropped, because Clipper treats subject
				// paths as closed.
				if (path.Count > 2 && path[0] == path[path.Count - 1])
				{
					path.RemoveAt(path.Count - 1);
				}
				if (path.Count >= 3)
				{
					// Collinear points are trimmed; a path that falls below 3 points afterwards is
					// skipped.
					path = Clipper.TrimCollinear(path);
					if (path.Count >= 3)
					{
						subjects.Add(path);
					}
				}
			}
			if (subjects.Count == 0)
			{
				failureReason = "all contours collapsed while cleaning";
				return false;
			}
			Clipper64 clipper = new Clipper64();
			clipper.AddSubject(subjects);
			PolyTree64 polytree = new PolyTree64();
			FillRule fillRule = (useEvenOddFill ? FillRule.EvenOdd : FillRule.NonZero);
			// A union of subjects alone merges their overlaps under the fill rule. Example: two
			// overlapping squares with NonZero become one outline; with EvenOdd the shared region
			// becomes a hole.
			if (!clipper.Execute(ClipType.Union, fillRule, polytree))
			{
				failureReason = "the SVG fill could not be resolved";
				return false;
			}
			List<SvgContour> resolved = new List<SvgContour>(subjects.Count);
			for (int k = 0; k < polytree.Count; k++)
			{
				AddSvgPolyTreeContour(polytree[k], -1, resolved);
			}
			if (resolved.Count == 0)
			{
				failureReason = "the SVG fill resolved to no solid areas";
				return false;
			}
			// Replaced in place because callers keep using the same list object.
			contours.Clear();
			contours.AddRange(resolved);
			return true;
		}

		/// <summary>
		/// Adds a tree node before its children, depth first. The children of an outer polygon are
		/// holes, and a hole's children are islands whose isHole is false, so TryBuildSvgMesh
		/// treats them as new solids.
		/// </summary>
		private static void AddSvgPolyTreeContour(PolyPath64 node, int parent, List<SvgContour> contours)
		{
			Path64 polygon = node.Polygon;
			if (polygon == null || polygon.Count < 3)
			{
				return;
			}
			float clipperToWorld = 1E-06f;
			List<Vector3> points = new List<Vector3>(polygon.Count);
			for (int i = 0; i < polygon.Count; i++)
			{
				points.Add(new Vector3((float)polygon[i].X * clipperToWorld, (float)polygon[i].Y * clipperToWorld, 0f));
			}
			SvgContour svgContour = new SvgContour
			{
				points = points,
				isHole = node.IsHole,
				parent = parent,
				signedArea = SignedSvgArea(points)
			};
			// Orientation is made to match the role: solids end with zero or positive area and
			// holes with negative area, so walls built from solids and from holes wind in opposite
			// directions.
			if ((svgContour.signedArea < 0f) != svgContour.isHole)
			{
				svgContour.points.Reverse();
				svgContour.signedArea = 0f - svgContour.signedArea;
			}
			// The node's own index, taken before it is added, is the parent index handed to its
			// children.
			int nodeIndex = contours.Count;
			contours.Add(svgContour);
			for (int j = 0; j < node.Count; j++)
			{
				AddSvgPolyTreeContour(node[j], nodeIndex, contours);
			}
		}

		/// <summary>
		/// Shoelace formula, positive when the points run anticlockwise with x right and y up.
		/// Example: (0,0),(1,0),(1,1),(0,1) gives 1.
		/// </summary>
		private static float SignedSvgArea(List<Vector3> points)
		{
			float twiceArea = 0f;
			int index = 0;
			int previousIndex = points.Count - 1;
			for (; index < points.Count; index++)
			{
				twiceArea += points[previousIndex].x * points[index].y - points[index].x * points[previousIndex].y;
				previousIndex = index;
			}
			return 0.5f * twiceArea;
		}

		/// <summary>
		/// Adds one solid to the shared lists: the triangulated cap at z = -halfDepth and again at
		/// +halfDepth, then a wall around the outline and around each hole. Indices are offset by
		/// the list sizes at the time of appending, so several solids can share the lists.
		/// </summary>
		private static bool AppendSvgSolid(SvgContour solid, List<SvgContour> holes, float halfDepth, List<Vector3> vertices, List<int> triangles)
		{
			if (!TryTriangulateSvgContour(solid, holes, out var capVertices, out var capTriangles))
			{
				return false;
			}
			if (capVertices.Length == 0 || capTriangles.Length == 0)
			{
				return false;
			}
			int backStart = vertices.Count;
			for (int i = 0; i < capVertices.Length; i++)
			{
				vertices.Add(new Vector3(capVertices[i].x, capVertices[i].y, 0f - halfDepth));
			}
			int frontStart = vertices.Count;
			for (int j = 0; j < capVertices.Length; j++)
			{
				vertices.Add(new Vector3(capVertices[j].x, capVertices[j].y, halfDepth));
			}
			for (int k = 0; k + 2 < capTriangles.Length; k += 3)
			{
				int corner0 = capTriangles[k];
				int corner1 = capTriangles[k + 1];
				int corner2 = capTriangles[k + 2];
				Vector3 p0 = capVertices[corner0];
				Vector3 p1 = capVertices[corner1];
				Vector3 p2 = capVertices[corner2];
				// A positive cross product means the triangle runs anticlockwise in x and y;
				// swapping two corners makes every back triangle clockwise. Front triangles are
				// then written in reverse order, so the two caps wind opposite ways.
				if ((p1.x - p0.x) * (p2.y - p0.y) - (p2.x - p0.x) * (p1.y - p0.y) > 0f)
				{
					int swap = corner1;
					corner1 = corner2;
					corner2 = swap;
				}
				triangles.Add(backStart + corner0);
				triangles.Add(backStart + corner1);
				triangles.Add(backStart + corner2);
				triangles.Add(frontStart + corner0);
				triangles.Add(frontStart + corner2);
				triangles.Add(frontStart + corner1);
			}
			AppendSvgWall(solid, halfDepth, vertices, triangles);
			if (holes != null)
			{
				for (int l = 0; l < holes.Count; l++)
				{
					AppendSvgWall(holes[l], halfDepth, vertices, triangles);
				}
			}
			return true;
		}

		/// <summary>
		/// Constrained Delaunay triangulation of one outline with its holes through Poly2Tri. Any
		/// exception is logged and gives false, which fails the whole mesh build.
		/// </summary>
		private static bool TryTriangulateSvgContour(SvgContour solid, List<SvgContour> holes, out Vector3[] capVertices, out int[] capTriangles)
		{
			capVertices = null;
			capTriangles = null;
			try
			{
				Polygon polygon = new Polygon(ToPoly2TriPoints(solid.points));
				if (holes != null)
				{
					for (int i = 0; i < holes.Count; i++)
					{
						polygon.AddHole(new Polygon(ToPoly2TriPoints(holes[i].points)));
					}
				}
				DTSweepContext sweepContext = new DTSweepContext();
				sweepContext.PrepareTriangulation(polygon);
				DTSweep.Triangulate(sweepContext);
				// Points shared by several triangles have the same VertexCode, so each distinct
				// point becomes one vertex, scaled back by 0.0001.
				Dictionary<uint, int> vertexIndexByCode = new Dictionary<uint, int>();
				List<Vector3> vertices = new List<Vector3>();
				foreach (DelaunayTriangle triangle in polygon.Triangles)
				{
					foreach (TriangulationPoint point in triangle.Points)
					{
						if (!vertexIndexByCode.ContainsKey(point.VertexCode))
						{
							vertexIndexByCode[point.VertexCode] = vertices.Count;
							vertices.Add(new Vector3(point.Xf * SVG_TRIANGULATION_INVERSE_SCALE, point.Yf * SVG_TRIANGULATION_INVERSE_SCALE, 0f));
						}
					}
				}
				List<int> triangles = new List<int>(polygon.Triangles.Count * 3);
				foreach (DelaunayTriangle triangle in polygon.Triangles)
				{
					triangles.Add(vertexIndexByCode[triangle.Points[0].VertexCode]);
					triangles.Add(vertexIndexByCode[triangle.Points[1].VertexCode]);
					triangles.Add(vertexIndexByCode[triangle.Points[2].VertexCode]);
				}
				capVertices = vertices.ToArray();
				capTriangles = triangles.ToArray();
				return capVertices.Length != 0 && capTriangles.Length != 0;
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogWarning("SVG import: contour skipped - " + ex.GetType().Name + ": " + ex.Message);
				return false;
			}
		}

		private static List<PolygonPoint> ToPoly2TriPoints(List<Vector3> points)
		{
			List<PolygonPoint> polygonPoints = new List<PolygonPoint>(points.Count);
			for (int i = 0; i < points.Count; i++)
			{
				polygonPoints.Add(new PolygonPoint(points[i].x * SVG_TRIANGULATION_SCALE, points[i].y * SVG_TRIANGULATION_SCALE));
			}
			return polygonPoints;
		}

		/// <summary>
		/// Adds a vertex pair per contour point, back at 2j and front at 2j+1, and two triangles
		/// for each edge to the next point, wrapping at the end. Example: a 4-point contour adds 8
		/// vertices and 8 triangles. Wall vertices are separate from the cap vertices.
		/// </summary>
		private static void AppendSvgWall(SvgContour contour, float halfDepth, List<Vector3> vertices, List<int> triangles)
		{
			int pointCount = contour.points.Count;
			if (pointCount < 3)
			{
				return;
			}
			int firstVertex = vertices.Count;
			for (int i = 0; i < pointCount; i++)
			{
				Vector3 point = contour.points[i];
				vertices.Add(new Vector3(point.x, point.y, 0f - halfDepth));
				vertices.Add(new Vector3(point.x, point.y, halfDepth));
			}
			for (int j = 0; j < pointCount; j++)
			{
				int next = (j + 1) % pointCount;
				int backVertex = firstVertex + 2 * j;
				int nextBackVertex = firstVertex + 2 * next;
				triangles.Add(backVertex);
				triangles.Add(nextBackVertex);
				triangles.Add(nextBackVertex + 1);
				triangles.Add(backVertex);
				triangles.Add(nextBackVertex + 1);
				triangles.Add(backVertex + 1);
			}
		}

		/// <summary>
		/// Marks a new mesh as drawn, in the "_drawn" category, with the "svg" tag; the count tag
		/// is added only when countsAsImport is true.
		/// </summary>
		private static void StampSvgShapeForShapePack(DataModelMesh newMesh, string importUID, bool countsAsImport)
		{
			newMesh.meshType = DataModel.MeshType.Drawn;
			newMesh.category = "_drawn";
			AddSvgMetadataTag(newMesh, "svg");
			if (countsAsImport)
			{
				AddSvgMetadataTag(newMesh, "svg-import-count");
			}
		}

		/// <summary>
		/// The primary colour is stored as RGBA hex, for example opaque red as
		/// "svg-color:FF0000FF". A second-colour tag is added only for fills that are neither solid
		/// nor hollow.
		/// </summary>
		private static void StampSvgColorsForShapePack(DataModelMesh newMesh, RageSpline spline)
		{
			if (!(spline == null))
			{
				AddSvgMetadataTag(newMesh, "svg-color:" + ColorUtility.ToHtmlStringRGBA(GetSvgSplineIconColor(spline)));
				if (spline.GetFill() != RageSpline.Fill.Hollow && spline.GetFill() != RageSpline.Fill.Solid)
				{
					AddSvgMetadataTag(newMesh, "svg-color2:" + ColorUtility.ToHtmlStringRGBA(spline.GetFillColor2()));
				}
			}
		}

		private static void StampSvgColorsForShapePack(DataModelMesh newMesh, Color fillColor)
		{
			AddSvgMetadataTag(newMesh, "svg-color:" + ColorUtility.ToHtmlStringRGBA(fillColor));
		}

		/// <summary>
		/// Tags carry the current user id and language code. TagExists keeps the same tag from
		/// being added twice.
		/// </summary>
		private static void AddSvgMetadataTag(DataModelMesh newMesh, string text)
		{
			DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
			dataModelTag.text = text;
			dataModelTag.userID = SocialManager.Instance.m_nUserID;
			dataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
			if (!CyneRa.Helper.DesignActionHelper.TagExists(in newMesh.tagDatas, in dataModelTag))
			{
				newMesh.tagDatas.Add(dataModelTag);
			}
		}

		/// <summary>
		/// Adds the caller's extra tags the same way; a null mesh or tag array is a no-op.
		/// </summary>
		private static void AddSvgTags(DataModelMesh newMesh, string[] tags)
		{
			if (newMesh == null || tags == null)
			{
				return;
			}
			foreach (string text in tags)
			{
				DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
				dataModelTag.text = text;
				dataModelTag.userID = SocialManager.Instance.m_nUserID;
				dataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
				if (!CyneRa.Helper.DesignActionHelper.TagExists(in newMesh.tagDatas, in dataModelTag))
				{
					newMesh.tagDatas.Add(dataModelTag);
				}
			}
		}

		/// <summary>
		/// Both conditions are needed: the category must equal "_drawn" exactly, and some tag must
		/// be "svg" in any case.
		/// </summary>
		public static bool IsImportedSvgShape(DataModelMesh meshData)
		{
			if (meshData == null || meshData.category != "_drawn" || meshData.tagDatas == null)
			{
				return false;
			}
			for (int i = 0; i < meshData.tagDatas.Count; i++)
			{
				if (string.Equals(meshData.tagDatas[i].text, "svg", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the stored colour tag when present; otherwise the colour is read from the shape's
		/// icon. The second colour is applied only when its tag can be read.
		/// </summary>
		public static void ApplyStoredSvgColors(ViewShape viewShape, DataModelMesh meshData)
		{
			if (!(viewShape == null) && IsImportedSvgShape(meshData) && (TryGetStoredSvgColor(meshData, "svg-color:", out var color) || TryGetLegacySvgIconColor(meshData, out color)))
			{
				ApplySvgShapeColor(viewShape, color, TryGetStoredSvgColor(meshData, "svg-color2:", out var secondaryColor) ? new Color?(secondaryColor) : ((Color?)null));
			}
		}

		/// <summary>
		/// Takes the centre of the display mesh's back face (bounds centre plus extents.z along
		/// forward) into world space and moves the shape so that point sits at z = 0. Example: a
		/// back face at z = -0.1 gives a move of +0.1. Values already near zero are left alone.
		/// </summary>
		public static void PlaceSvgShapeOnGridPlane(ViewShape viewShape)
		{
			if (!(viewShape == null) && !(viewShape.meshForDisplay == null))
			{
				Bounds bounds = viewShape.meshForDisplay.bounds;
				Vector3 backCentre = viewShape.transform.localToWorldMatrix.MultiplyPoint(bounds.center + Vector3.forward * bounds.extents.z);
				if (!Mathf.Approximately(backCentre.z, 0f))
				{
					viewShape.Move(new Vector3(0f, 0f, 0f - backCentre.z), ShapeManager.Instance.CurrentTime, true, true);
				}
			}
		}

		/// <summary>
		/// Uses the first tag with the prefix, prepending '#' so the hex parses as an HTML colour.
		/// If that tag cannot be parsed, false is returned without trying later tags. "svg-color2:"
		/// tags do not match the "svg-color:" prefix, because the character after "svg-color"
		/// differs.
		/// </summary>
		private static bool TryGetStoredSvgColor(DataModelMesh meshData, string prefix, out Color color)
		{
			color = Color.white;
			if (meshData == null || meshData.tagDatas == null)
			{
				return false;
			}
			for (int i = 0; i < meshData.tagDatas.Count; i++)
			{
				string text = meshData.tagDatas[i].text;
				if (!string.IsNullOrEmpty(text) && text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				{
					return ColorUtility.TryParseHtmlString("#" + text.Substring(prefix.Length), out color);
				}
			}
			return false;
		}

		/// <summary>
		/// Recovers a colour from an icon. The first pixel is taken as the background, and the
		/// pixel with the largest squared RGB distance from it wins. That distance must be at least
		/// 64 (8 levels on one channel). Example: background (0,0,0) and pixel (5,5,5) give 75,
		/// which is accepted. The alpha of the result is forced opaque.
		/// </summary>
		private static bool TryGetLegacySvgIconColor(DataModelMesh meshData, out Color color)
		{
			color = Color.white;
			Texture2D icon = meshData.GetLargeTexture();
			// The large icon is preferred; the thumbnail is used when the large one is missing or
			// not CPU-readable.
			if (icon == null || !icon.isReadable)
			{
				icon = meshData.GetTexture();
			}
			if (icon == null || !icon.isReadable)
			{
				return false;
			}
			Color32[] pixels;
			try
			{
				pixels = icon.GetPixels32();
			}
			catch (UnityException)
			{
				return false;
			}
			if (pixels.Length == 0)
			{
				return false;
			}
			Color32 background = pixels[0];
			Color32 result = background;
			int maxSqrDistance = 0;
			for (int i = 1; i < pixels.Length; i++)
			{
				int dr = pixels[i].r - background.r;
				int dg = pixels[i].g - background.g;
				int db = pixels[i].b - background.b;
				int sqrDistance = dr * dr + dg * dg + db * db;
				if (sqrDistance > maxSqrDistance)
				{
					maxSqrDistance = sqrDistance;
					result = pixels[i];
				}
			}
			if (maxSqrDistance < 64)
			{
				return false;
			}
			result.a = byte.MaxValue;
			color = result;
			return true;
		}

		/// <summary>
		/// With the limit ignored nothing counts. An imported shape counts when it has the count
		/// tag. Without that tag it counts only when it also has no "svg-import:" id tag, so
		/// imported shapes that carry neither tag still count.
		/// </summary>
		public static bool CountsTowardSvgImportAllowance(DataModelMesh meshData)
		{
			if (SvgImportPolicy.IsLimitIgnored)
			{
				return false;
			}
			if (!IsImportedSvgShape(meshData))
			{
				return false;
			}
			bool hasImportIdTag = false;
			for (int i = 0; i < meshData.tagDatas.Count; i++)
			{
				string text = meshData.tagDatas[i].text;
				if (string.Equals(text, "svg-import-count", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				if (!string.IsNullOrEmpty(text) && text.StartsWith("svg-import:", StringComparison.OrdinalIgnoreCase))
				{
					hasImportIdTag = true;
				}
			}
			return !hasImportIdTag;
		}

		/// <summary>
		/// Only flags the next canvas step as a drawn shape when the import targets the drawer.
		/// </summary>
		private static void MarkNextCanvasStepAsDrawnShape(bool bIsInDrawer)
		{
			if (bIsInDrawer)
			{
				ShapeManager.Instance.newDrawnShape = true;
			}
		}

		private static Color GetSvgSplineIconColor(RageSpline spline)
		{
			if (spline == null)
			{
				return Color.white;
			}
			if (spline.GetFill() != RageSpline.Fill.Hollow)
			{
				return spline.GetFillColor1();
			}
			return spline.GetOutlineColor1();
		}

		/// <summary>
		/// Paints the single-shape drawer icon from the mesh's own vertices and triangles at 256
		/// pixels.
		/// </summary>
		private static void GenerateSvgShapeIcon(DataModelMesh newMesh, Color fillColor)
		{
			SaveSvgShapeIcon(newMesh, RasterizeSvgShapeIcon(newMesh.vertices, newMesh.triangles, fillColor, SVG_ICON_SIZE));
		}

		private static void RepaintSvgTileIconFromGroup(DataModelMesh tile, List<DataModelMesh> pieces, List<Color> colors, List<Vector3> layouts)
		{
			SaveSvgShapeIcon(tile, RasterizeSvgGroupIcon(pieces, colors, layouts, SVG_ICON_SIZE));
		}

		/// <summary>
		/// Stores a 256-pixel icon and a 64-pixel thumbnail on the mesh. A null icon only logs a
		/// warning, and nothing is saved.
		/// </summary>
		private static void SaveSvgShapeIcon(DataModelMesh newMesh, Texture2D largeIcon)
		{
			if (largeIcon == null)
			{
				UnityEngine.Debug.LogWarning("SVG import: could not paint a drawer thumbnail for " + newMesh.meshName);
				return;
			}
			// The thumbnail starts as a full-size copy, so largeIcon must be 256 pixels square for
			// SetPixels32; both rasterisers are called with that size. It is then resized in place
			// to 64.
			Texture2D thumbnail = new Texture2D(SVG_ICON_SIZE, SVG_ICON_SIZE, TextureFormat.ARGB32, mipChain: false);
			thumbnail.SetPixels32(largeIcon.GetPixels32());
			thumbnail.Apply();
			TextureScale.Bilinear(thumbnail, SVG_ICON_THUMB_SIZE, SVG_ICON_THUMB_SIZE);
			newMesh.largeTexture = largeIcon;
			newMesh.texture = thumbnail;
			// The small and the large icon are both saved.
			newMesh.SaveTexture(isThumbnail: true, isExtra: false);
			newMesh.SaveTexture(isThumbnail: false, isExtra: false);
		}

		/// <summary>
		/// Fits the mesh's x/y bounding box into 88% of the icon, centred, and fills a coverage
		/// mask triangle by triangle. Example: an extent of 2 at size 256 gives a scale of 112.64
		/// pixels per unit. Null is returned for fewer than 3 vertices or indices, a zero or
		/// non-finite extent, or a result with no covered pixel.
		/// </summary>
		private static Texture2D RasterizeSvgShapeIcon(Vector3[] vertices, int[] triangles, Color fillColor, int size)
		{
			if (vertices == null || triangles == null || vertices.Length < 3 || triangles.Length < 3)
			{
				return null;
			}
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector3 vertex = vertices[i];
				if (vertex.x < minX)
				{
					minX = vertex.x;
				}
				if (vertex.x > maxX)
				{
					maxX = vertex.x;
				}
				if (vertex.y < minY)
				{
					minY = vertex.y;
				}
				if (vertex.y > maxY)
				{
					maxY = vertex.y;
				}
			}
			float extent = Mathf.Max(maxX - minX, maxY - minY);
			if (extent <= 0f || float.IsNaN(extent) || float.IsInfinity(extent))
			{
				return null;
			}
			float scale = (float)size * 0.88f / extent;
			// Chosen so the bounding box centre lands on size/2: ((minX+maxX)/2)·scale + offsetX =
			// size/2.
			float offsetX = 0.5f * ((float)size - (minX + maxX) * scale);
			float offsetY = 0.5f * ((float)size - (minY + maxY) * scale);
			bool[] covered = new bool[size * size];
			for (int j = 0; j + 2 < triangles.Length; j += 3)
			{
				FillSvgIconTriangle(covered, size, vertices[triangles[j]], vertices[triangles[j + 1]], vertices[triangles[j + 2]], scale, offsetX, offsetY);
			}
			// The shape colour is drawn opaque whatever the fill alpha.
			Color32 shapeColor = fillColor;
			shapeColor.a = byte.MaxValue;
			Color32 backgroundColor = GetSvgIconBackground(fillColor);
			Color32[] pixels = new Color32[covered.Length];
			bool anyCovered = false;
			for (int k = 0; k < pixels.Length; k++)
			{
				pixels[k] = (covered[k] ? shapeColor : backgroundColor);
				anyCovered |= covered[k];
			}
			if (!anyCovered)
			{
				return null;
			}
			Texture2D icon = new Texture2D(size, size, TextureFormat.ARGB32, mipChain: false);
			icon.SetPixels32(pixels);
			icon.Apply();
			icon.name = "SVG import icon";
			return icon;
		}

		/// <summary>
		/// Each layout holds (x offset, y offset, scale), so a piece's vertex maps to v·z + (x, y).
		/// The combined bounding box is fitted like a single icon, and the background follows the
		/// first piece's colour.
		/// </summary>
		private static Texture2D RasterizeSvgGroupIcon(List<DataModelMesh> pieces, List<Color> colors, List<Vector3> layouts, int size)
		{
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			for (int i = 0; i < pieces.Count; i++)
			{
				Vector3[] pieceVertices = pieces[i].vertices;
				if (pieceVertices == null)
				{
					continue;
				}
				for (int j = 0; j < pieceVertices.Length; j++)
				{
					float x = pieceVertices[j].x * layouts[i].z + layouts[i].x;
					float y = pieceVertices[j].y * layouts[i].z + layouts[i].y;
					if (x < minX)
					{
						minX = x;
					}
					if (x > maxX)
					{
						maxX = x;
					}
					if (y < minY)
					{
						minY = y;
					}
					if (y > maxY)
					{
						maxY = y;
					}
				}
			}
			float extent = Mathf.Max(maxX - minX, maxY - minY);
			if (extent <= 0f || float.IsNaN(extent) || float.IsInfinity(extent))
			{
				return null;
			}
			float scale = (float)size * 0.88f / extent;
			float offsetX = 0.5f * ((float)size - (minX + maxX) * scale);
			float offsetY = 0.5f * ((float)size - (minY + maxY) * scale);
			Color32 background = GetSvgIconBackground(colors[0]);
			Color32[] pixels = new Color32[size * size];
			for (int k = 0; k < pixels.Length; k++)
			{
				pixels[k] = background;
			}
			bool[] pieceCoverage = new bool[size * size];
			bool anyCovered = false;
			// Painted from the last piece to the first, so piece 0 is painted last and covers the
			// others where they overlap. The coverage mask is reused and cleared for each piece.
			for (int pieceIndex = pieces.Count - 1; pieceIndex >= 0; pieceIndex--)
			{
				Vector3[] pieceVertices = pieces[pieceIndex].vertices;
				int[] pieceTriangles = pieces[pieceIndex].triangles;
				if (pieceVertices == null || pieceTriangles == null || pieceVertices.Length < 3 || pieceTriangles.Length < 3)
				{
					continue;
				}
				float pieceScale = scale * layouts[pieceIndex].z;
				float pieceOffsetX = offsetX + layouts[pieceIndex].x * scale;
				float pieceOffsetY = offsetY + layouts[pieceIndex].y * scale;
				Array.Clear(pieceCoverage, 0, pieceCoverage.Length);
				for (int l = 0; l + 2 < pieceTriangles.Length; l += 3)
				{
					FillSvgIconTriangle(pieceCoverage, size, pieceVertices[pieceTriangles[l]], pieceVertices[pieceTriangles[l + 1]], pieceVertices[pieceTriangles[l + 2]], pieceScale, pieceOffsetX, pieceOffsetY);
				}
				Color32 pieceColor = colors[pieceIndex];
				pieceColor.a = byte.MaxValue;
				for (int m = 0; m < pieceCoverage.Length; m++)
				{
					if (pieceCoverage[m])
					{
						pixels[m] = pieceColor;
						anyCovered = true;
					}
				}
			}
			if (!anyCovered)
			{
				return null;
			}
			Texture2D icon = new Texture2D(size, size, TextureFormat.ARGB32, mipChain: false);
			icon.SetPixels32(pixels);
			icon.Apply();
			icon.name = "SVG import group icon";
			return icon;
		}

		/// <summary>
		/// Switches to white when the fill is within a squared RGB distance of 0.02 from the usual
		/// background, so the shape stays visible. Example: a fill equal to the background gives 0
		/// and a white background.
		/// </summary>
		private static Color32 GetSvgIconBackground(Color fillColor)
		{
			float dr = fillColor.r - (float)SVG_ICON_BACKGROUND.r / 255f;
			float dg = fillColor.g - (float)SVG_ICON_BACKGROUND.g / 255f;
			float db = fillColor.b - (float)SVG_ICON_BACKGROUND.b / 255f;
			if (dr * dr + dg * dg + db * db < 0.02f)
			{
				return new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
			}
			return SVG_ICON_BACKGROUND;
		}

		/// <summary>
		/// Barycentric fill tested at pixel centres (+0.5), inside the triangle's bounding box
		/// clamped to the icon. The weights are divided by the signed area, so either winding
		/// works, and pixels exactly on an edge count as covered. Triangles with near-zero pixel
		/// area are skipped.
		/// </summary>
		private static void FillSvgIconTriangle(bool[] covered, int size, Vector3 a, Vector3 b, Vector3 c, float scale, float offsetX, float offsetY)
		{
			float ax = a.x * scale + offsetX;
			float ay = a.y * scale + offsetY;
			float bx = b.x * scale + offsetX;
			float by = b.y * scale + offsetY;
			float cx = c.x * scale + offsetX;
			float cy = c.y * scale + offsetY;
			float twiceArea = (bx - ax) * (cy - ay) - (cx - ax) * (by - ay);
			if (Mathf.Abs(twiceArea) < 1E-06f)
			{
				return;
			}
			int minPixelX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(ax, Mathf.Min(bx, cx))));
			int maxPixelX = Mathf.Min(size - 1, Mathf.CeilToInt(Mathf.Max(ax, Mathf.Max(bx, cx))));
			int minPixelY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(ay, Mathf.Min(by, cy))));
			int maxPixelY = Mathf.Min(size - 1, Mathf.CeilToInt(Mathf.Max(ay, Mathf.Max(by, cy))));
			float inverseTwiceArea = 1f / twiceArea;
			for (int i = minPixelY; i <= maxPixelY; i++)
			{
				float pixelY = (float)i + 0.5f;
				int rowStart = i * size;
				for (int j = minPixelX; j <= maxPixelX; j++)
				{
					float pixelX = (float)j + 0.5f;
					float weightA = ((bx - pixelX) * (cy - pixelY) - (cx - pixelX) * (by - pixelY)) * inverseTwiceArea;
					if (!(weightA < 0f))
					{
						float weightB = ((cx - pixelX) * (ay - pixelY) - (ax - pixelX) * (cy - pixelY)) * inverseTwiceArea;
						if (!(weightB < 0f) && !(1f - weightA - weightB < 0f))
						{
							covered[rowStart + j] = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// When the "_drawn" category list is loaded, the shape is added to each non-empty "_drawn"
		/// internal pack and inserted at the front of the category list. PopulateAssets is told
		/// about it in every case.
		/// </summary>
		private static void AddSvgShapeToShapePack(string uniqueID)
		{
			if (HandleSocialEvents.Instance != null && HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_drawn"))
			{
				ShapeExplorer.ShapePackData[] packs = ShapeExplorer.Instance.shaperInternalPackDatas ?? new ShapeExplorer.ShapePackData[0];
				foreach (ShapeExplorer.ShapePackData shapePackData in packs)
				{
					if (!(shapePackData.packCategory != "_drawn") && shapePackData.meshIdsInPack.Count > 0)
					{
						ShapeExplorer.Instance.AddShapeToInternalPack(EnuDesignType.Shaper, "_drawn", uniqueID);
					}
				}
				HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"].Insert(0, uniqueID);
			}
			PopulateAssets.Instance.AddNewShape(uniqueID, "_drawn");
		}

		/// <summary>
		/// Only the owner's own imported SVG shapes qualify: drawn type, "_drawn" category, not
		/// read-only, not already deleted.
		/// </summary>
		public static bool IsDeletableDrawerShape(DataModelMesh meshData)
		{
			if (meshData == null || meshData.readOnly || meshData.wasDeleted || meshData.meshType != DataModel.MeshType.Drawn || meshData.category != "_drawn" || meshData.ownerID != SocialManager.Instance.m_nUserID)
			{
				return false;
			}
			if (!IsImportedSvgShape(meshData))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Stores the id and creates a receiver, then shows a yes/no popup that answers by calling
		/// ConfirmDrawerShapeDelete on that receiver. Shapes that do not qualify get no popup.
		/// </summary>
		public static void RequestDrawerShapeDelete(string uniqueID)
		{
			if (IsDeletableDrawerShape(MeshManager.Instance.GetMeshData(uniqueID)))
			{
				pendingShapeDeleteUid = uniqueID;
				GameObject receiver = new GameObject("SvgDrawerShapeDeleteReceiver");
				receiver.AddComponent<DrawerShapeDeleteReceiver>();
				LanguageManager instance = LanguageManager.Instance;
				PopupManager.Instance.ShowYesNoPopup(instance.GetTextValue("DialogTitle10"), instance.GetTextValue("PopupLabelDeleteShapeConfirm"), instance.GetTextValue("ButtonYes"), instance.GetTextValue("ButtonNo"), receiver, "ConfirmDrawerShapeDelete", PopupType.delete, 10);
			}
		}

		public static void ConfirmDrawerShapeDelete(bool confirmed)
		{
			// The pending id is taken and cleared before anything else, so a repeated or late
			// answer finds nothing to delete.
			string pendingUid = pendingShapeDeleteUid;
			pendingShapeDeleteUid = null;
			if (confirmed && !string.IsNullOrEmpty(pendingUid))
			{
				DeleteDrawerShape(MeshManager.Instance.GetMeshData(pendingUid));
			}
		}

		/// <summary>
		/// Checks again that the shape qualifies, since the popup may be answered some time after
		/// the request. The shape is removed from the category list, from the visible grid when the
		/// "_drawn" category is showing, and from the internal pack. It is then marked deleted and
		/// saved locally, and removed on the server only while online.
		/// </summary>
		private static void DeleteDrawerShape(DataModelMesh meshData)
		{
			if (!IsDeletableDrawerShape(meshData))
			{
				return;
			}
			string uniqueID = meshData.uniqueID;
			if (HandleSocialEvents.Instance != null && HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_drawn"))
			{
				HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"].Remove(uniqueID);
			}
			if (UserSettings.Instance.currentCategory == "_drawn" && ShapeExplorer.Instance != null)
			{
				ShapeExplorer.Instance.RemoveShapeFromGrid(ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), uniqueID);
			}
			if (ShapeExplorer.Instance != null)
			{
				ShapeExplorer.Instance.RemoveShapeFromInternalPack(EnuDesignType.Shaper, "_drawn", uniqueID);
			}
			meshData.wasDeleted = true;
			meshData.SaveMetadata();
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				SocialManager.Instance.RemoveMeshFromDrawer(uniqueID, DataModel.MeshType.Drawn, HandleSocialEvents.Instance.gameObject);
			}
		}

		/// <summary>
		/// Builds one shape per importable spline with its own icon, lays the pieces out relative
		/// to each other, and groups them. For drawer imports the first piece becomes a tile that
		/// lists all pieces. Splines that cannot be filled are skipped and counted.
		/// </summary>
		private static void AddSvgSplineGroup(RageSpline[] splines, string fileName, string importUID, string[] aTags, bool bIsInDrawer)
		{
			List<RageSpline> orderedSplines = new List<RageSpline>(splines);
			orderedSplines.Sort((RageSpline g1, RageSpline g2) => g2.transform.position.z.CompareTo(g1.transform.position.z));
			ShapeManager.Instance.selectedShapes.Clear();
			List<GameObject> pieceObjects = new List<GameObject>();
			List<Bounds> pieceBoundsList = new List<Bounds>(splines.Length);
			List<DataModelMesh> pieceMeshes = new List<DataModelMesh>(splines.Length);
			List<Color> pieceColors = new List<Color>(splines.Length);
			Vector3 spawnPosition = Vector3.zero;
			int skippedCount = 0;
			bool countsAsImport = false;
			for (int i = 0; i < orderedSplines.Count; i++)
			{
				RageSpline rageSpline = orderedSplines[i];
				// TryGetImportableSvgSpline can change the spline in place, turning a gradient
				// into a solid or rebuilding its outline, before it is copied.
				if (!TryGetImportableSvgSpline(rageSpline))
				{
					skippedCount++;
					continue;
				}
				DataModelMesh pieceMesh = new DataModelMesh
				{
					isOnServer = false,
					isInDrawer = bIsInDrawer,
					uniqueID = SocialManager.Instance.GenerateGUID(),
					meshName = fileName + i,
					isBaseDataLoaded = true,
					modificationDate = DateTime.Now
				};
				// The first piece that passes gets the count tag; the flag flips afterwards so no
				// later piece does.
				StampSvgShapeForShapePack(pieceMesh, importUID, !countsAsImport);
				countsAsImport = true;
				StampSvgColorsForShapePack(pieceMesh, rageSpline);
				AddSvgTags(pieceMesh, aTags);
				MeshManager.Instance.AddMeshData(pieceMesh);
				pieceMesh.isFilled = rageSpline.GetFill() != RageSpline.Fill.Hollow;
				pieceMesh.vertexCount = rageSpline.GetVertexCount();
				pieceMesh.vertices = new Vector3[rageSpline.rageMeshVerts.Length];
				for (int j = 0; j < rageSpline.rageMeshVerts.Length; j++)
				{
					pieceMesh.vertices[j] = rageSpline.transform.TransformPoint(rageSpline.rageMeshVerts[j]);
				}
				pieceMesh.uv = new Vector2[pieceMesh.vertices.Length];
				pieceMesh.triangles = new int[rageSpline.rageMeshTris.Length];
				for (int k = 0; k < rageSpline.rageMeshTris.Length; k++)
				{
					pieceMesh.triangles[k] = rageSpline.rageMeshTris[k];
				}
				RageSplinePoint[] points = rageSpline.spline.points;
				pieceMesh.points = new Vector3[points.Length];
				pieceMesh.controls = new Vector3[points.Length * 2];
				pieceMesh.natural = new bool[points.Length];
				for (int l = 0; l < points.Length; l++)
				{
					RageSplinePoint rageSplinePoint = points[l];
					pieceMesh.points[l] = rageSplinePoint.point;
					pieceMesh.controls[l * 2] = rageSplinePoint.inCtrl;
					pieceMesh.controls[l * 2 + 1] = rageSplinePoint.outCtrl;
					pieceMesh.natural[l] = rageSplinePoint.natural;
				}
				Bounds meshBounds = RuntimeEditor.UVGeneratingAndMeshShrink(ref pieceMesh.vertices, ref pieceMesh.uv, rageSpline.extrudeDepth > 0f);
				pieceMesh.GenerateSmoothSplitMesh();
				pieceMesh.ExtractOutlinePoints();
				// The icon is painted and assigned before the shape goes onto the canvas.
				GenerateSvgShapeIcon(pieceMesh, GetSvgSplineIconColor(rageSpline));
				ViewShape viewShape = ShapeManager.Instance.AddAndSelectShape(spawnPosition, pieceMesh.uniqueID, true, true, true, false, -1f, false, null);
				// A piece whose view cannot be created is counted as skipped. It is left out of
				// pieceMeshes, so the save loop below does not save it.
				if (viewShape == null)
				{
					UnityEngine.Debug.LogWarning("SVG import: piece " + i + " could not be added to the canvas");
					skippedCount++;
					continue;
				}
				pieceObjects.Add(viewShape.gameObject);
				pieceBoundsList.Add(meshBounds);
				pieceMeshes.Add(pieceMesh);
				pieceColors.Add(GetSvgSplineIconColor(rageSpline));
				ApplySvgSplineColors(viewShape, rageSpline);
			}
			if (pieceObjects.Count == 0)
			{
				ShowSvgImportFailure(SvgImportError.NoPieceUsable, "none of the " + splines.Length + " pieces could be made into a shape");
				return;
			}
			if (skippedCount > 0)
			{
				UnityEngine.Debug.LogWarning("SVG import: " + skippedCount + " of " + splines.Length + " pieces were skipped because they could not be filled");
			}
			Bounds unionBounds = pieceBoundsList[0];
			for (int m = 1; m < pieceBoundsList.Count; m++)
			{
				unionBounds.Encapsulate(pieceBoundsList[m]);
			}
			float drawingSize = Mathf.Max(unionBounds.size.x, unionBounds.size.y);
			List<Vector3> layouts = new List<Vector3>(pieceObjects.Count);
			for (int n = 0; n < pieceObjects.Count; n++)
			{
				Bounds pieceBounds = pieceBoundsList[n];
				float pieceScale = Mathf.Max(pieceBounds.size.x, pieceBounds.size.y) / drawingSize;
				// Offsets are kept as fractions of the drawing size; PlaceSvgGroupPiece applies
				// the factor of 20. The same numbers go into the tile's piece tags, so
				// TryAddSvgImportGroup can rebuild the same arrangement.
				float offsetX = (pieceBounds.center.x - unionBounds.center.x) / drawingSize;
				float offsetY = (pieceBounds.center.y - unionBounds.center.y) / drawingSize;
				layouts.Add(new Vector3(offsetX, offsetY, pieceScale));
				ViewShape pieceShape = pieceObjects[n].GetComponent<ViewShape>();
				if (!float.IsNaN(pieceScale))
				{
					PlaceSvgGroupPiece(pieceShape, spawnPosition, offsetX, offsetY, pieceScale);
				}
			}
			GroupSvgShapes(pieceObjects);
			if (bIsInDrawer)
			{
				// Piece tags and the repainted tile icon are set before any piece is saved.
				StampSvgGroupAsOneDrawerShape(pieceMeshes, pieceColors, layouts);
			}
			// Every other piece is saved first and the tile, piece 0, last.
			for (int pieceIndex = 1; pieceIndex < pieceMeshes.Count; pieceIndex++)
			{
				pieceMeshes[pieceIndex].Save();
			}
			pieceMeshes[0].Save();
			if (bIsInDrawer)
			{
				AddSvgShapeToShapePack(pieceMeshes[0].uniqueID);
			}
			// Drawer imports use a different undo type from canvas-only imports.
			ShapeManager.Instance.AddToUndo(pieceObjects, (!bIsInDrawer) ? DataModel.UndoRedoType.Add : DataModel.UndoRedoType.DuplicateDrawerMesh);
			ShapeManager.Instance.selectedShapes.Clear();
			foreach (GameObject selectedPiece in pieceObjects)
			{
				ShapeManager.Instance.selectedShapes.Add(selectedPiece);
			}
			ShapeExplorer.Instance.Close();
			LanguageManager instance = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle52"), instance.GetTextValue("PopupContent37"), instance.GetTextValue("ButtonOk"), null, "");
		}

		/// <summary>
		/// Scales the piece absolutely about the spawn point, then moves it by 20 times its
		/// fractional offset. Example: offset (0.3,0.1) moves it by (6,2).
		/// </summary>
		private static void PlaceSvgGroupPiece(ViewShape viewShape, Vector3 spawnPosition, float offsetX, float offsetY, float scale)
		{
			float currentTime = ShapeManager.Instance.CurrentTime;
			viewShape.Scale(spawnPosition, new Vector3(scale, scale, 1f), absolute: true, currentTime);
			viewShape.Move(new Vector3(20f * offsetX, 20f * offsetY, 0f), currentTime, true, true);
		}

		/// <summary>
		/// One new group id for all shapes, with the first as king; a single shape is left
		/// ungrouped.
		/// </summary>
		private static void GroupSvgShapes(List<GameObject> shapes)
		{
			if (shapes.Count <= 1)
			{
				return;
			}
			string guid = SocialManager.Instance.GenerateGUID();
			for (int i = 0; i < shapes.Count; i++)
			{
				ViewShape viewShape = shapes[i].GetComponent<ViewShape>();
				viewShape.dataModelShape.modelBase.groupUID = guid;
				viewShape.dataModelShape.modelBase.isGroupKing = i == 0;
			}
		}

		/// <summary>
		/// Turns the first piece into the drawer tile. It gets one "svg-piece:" tag per piece,
		/// itself included, for example "svg-piece:&lt;id&gt;|0.3|0.1|0.4". Every other piece gets
		/// the member tag that hides it from the drawer, and the tile's icon is repainted from all
		/// pieces. Fewer than two pieces changes nothing.
		/// </summary>
		private static void StampSvgGroupAsOneDrawerShape(List<DataModelMesh> pieces, List<Color> colors, List<Vector3> layouts)
		{
			if (pieces.Count < 2)
			{
				return;
			}
			DataModelMesh newMesh = pieces[0];
			for (int i = 0; i < pieces.Count; i++)
			{
				AddSvgMetadataTag(newMesh, "svg-piece:" + pieces[i].uniqueID + "|" + FormatSvgLayoutNumber(layouts[i].x) + "|" + FormatSvgLayoutNumber(layouts[i].y) + "|" + FormatSvgLayoutNumber(layouts[i].z));
			}
			for (int j = 1; j < pieces.Count; j++)
			{
				AddSvgMetadataTag(pieces[j], "svg-piece-member");
			}
			RepaintSvgTileIconFromGroup(newMesh, pieces, colors, layouts);
		}

		/// <summary>
		/// Places a group tile's pieces only when every piece is on this device. Base data not yet
		/// in memory is loaded with GetBaseData, and any piece still missing returns false before
		/// the canvas is touched. Each piece is spawned, laid out from its stored layout and
		/// coloured from its tags, then the pieces are grouped, added to undo and selected.
		/// </summary>
		public static bool TryAddSvgImportGroup(string uniqueID, Vector3 spawnPosition)
		{
			if (!TryGetSvgGroupPieces(MeshManager.Instance.GetMeshData(uniqueID), out var pieceIDs, out var layouts))
			{
				return false;
			}
			List<DataModelMesh> pieces = new List<DataModelMesh>(pieceIDs.Count);
			for (int i = 0; i < pieceIDs.Count; i++)
			{
				DataModelMesh meshData = MeshManager.Instance.GetMeshData(pieceIDs[i]);
				if (meshData == null || (!meshData.isBaseDataLoaded && !meshData.GetBaseData()))
				{
					UnityEngine.Debug.LogWarning("SVG drawer tile " + uniqueID + ": piece " + pieceIDs[i] + " is not on this device");
					return false;
				}
				pieces.Add(meshData);
			}
			ShapeManager.Instance.selectedShapes.Clear();
			List<GameObject> pieceObjects = new List<GameObject>(pieces.Count);
			for (int j = 0; j < pieces.Count; j++)
			{
				ViewShape viewShape = ShapeManager.Instance.AddAndSelectShape(spawnPosition, pieces[j].uniqueID, true, false, true, false, -1f, false, null);
				if (!(viewShape == null))
				{
					PlaceSvgGroupPiece(viewShape, spawnPosition, layouts[j].x, layouts[j].y, layouts[j].z);
					ApplyStoredSvgColors(viewShape, pieces[j]);
					pieceObjects.Add(viewShape.gameObject);
				}
			}
			// Pieces whose view cannot be created are left out; if none remain, nothing is
			// grouped.
			if (pieceObjects.Count == 0)
			{
				return false;
			}
			GroupSvgShapes(pieceObjects);
			ShapeManager.Instance.AddToUndo(pieceObjects, DataModel.UndoRedoType.Add);
			ShapeManager.Instance.selectedShapes.Clear();
			foreach (GameObject pieceObject in pieceObjects)
			{
				ShapeManager.Instance.selectedShapes.Add(pieceObject);
			}
			return true;
		}

		/// <summary>
		/// A tile counts as a group only when it has at least two readable piece tags.
		/// </summary>
		public static bool IsSvgImportGroup(string uniqueID)
		{
			List<string> pieceIDs;
			List<Vector3> layouts;
			return TryGetSvgGroupPieces(MeshManager.Instance.GetMeshData(uniqueID), out pieceIDs, out layouts);
		}

		/// <summary>
		/// Tries the local path first. Otherwise it asks for missing metadata, then for missing
		/// base data, polling each stage once per frame for up to 60 seconds, and makes a final
		/// attempt. Every failure after the indicator appears hides it and shows the missing-data
		/// popup.
		/// </summary>
		public static IEnumerator AddSvgImportGroup(string uniqueID, Vector3 spawnPosition)
		{
			if (TryAddSvgImportGroup(uniqueID, spawnPosition))
			{
				yield break;
			}
			// Not a group tile at all: there is nothing to download and no indicator is shown.
			if (!TryGetSvgGroupPieces(MeshManager.Instance.GetMeshData(uniqueID), out var pieceIDs, out var _))
			{
				yield break;
			}
			ShapeManager.Instance.ShowLoadingIndicator();
			List<string> missingMetadataIDs = new List<string>();
			for (int i = 0; i < pieceIDs.Count; i++)
			{
				if (MeshManager.Instance.GetMeshData(pieceIDs[i]) == null)
				{
					missingMetadataIDs.Add(pieceIDs[i]);
				}
			}
			if (missingMetadataIDs.Count > 0)
			{
				if (!CanDownloadSvgGroupPieces())
				{
					StopSvgGroupLoadingWithError();
					yield break;
				}
				SocialManager.Instance.GetBasicMeshInfo(missingMetadataIDs, HandleSocialEvents.Instance.gameObject);
				// The wait ends early once every requested piece has metadata. When the deadline
				// passes, the loop below finds the piece still missing and reports it.
				float deadline = Time.realtimeSinceStartup + SVG_GROUP_DOWNLOAD_TIMEOUT_SECONDS;
				while (Time.realtimeSinceStartup < deadline)
				{
					bool metadataLoaded = true;
					for (int m = 0; m < missingMetadataIDs.Count; m++)
					{
						if (MeshManager.Instance.GetMeshData(missingMetadataIDs[m]) == null)
						{
							metadataLoaded = false;
							break;
						}
					}
					if (metadataLoaded)
					{
						break;
					}
					yield return null;
				}
			}
			List<string> missingDataIDs = new List<string>();
			for (int j = 0; j < pieceIDs.Count; j++)
			{
				DataModelMesh meshData = MeshManager.Instance.GetMeshData(pieceIDs[j]);
				if (meshData == null)
				{
					UnityEngine.Debug.LogWarning("SVG drawer tile " + uniqueID + ": piece " + pieceIDs[j] + " metadata is unavailable after download");
					StopSvgGroupLoadingWithError();
					yield break;
				}
				// GetBaseData tries a local load first; only pieces still without data are
				// downloaded.
				if (!meshData.isBaseDataLoaded && !meshData.GetBaseData())
				{
					missingDataIDs.Add(pieceIDs[j]);
				}
			}
			if (missingDataIDs.Count > 0)
			{
				if (!CanDownloadSvgGroupPieces())
				{
					StopSvgGroupLoadingWithError();
					yield break;
				}
				for (int k = 0; k < missingDataIDs.Count; k++)
				{
					SocialManager.Instance.GetMeshData(missingDataIDs[k], HandleSocialEvents.Instance.gameObject);
				}
				float deadline = Time.realtimeSinceStartup + SVG_GROUP_DOWNLOAD_TIMEOUT_SECONDS;
				// A piece is ready once its base data is loaded. The final TryAddSvgImportGroup
				// call decides, whether or not the deadline passed.
				while (Time.realtimeSinceStartup < deadline)
				{
					bool dataLoaded = true;
					for (int l = 0; l < missingDataIDs.Count; l++)
					{
						DataModelMesh pieceMesh = MeshManager.Instance.GetMeshData(missingDataIDs[l]);
						if (pieceMesh == null || !pieceMesh.isBaseDataLoaded)
						{
							dataLoaded = false;
							break;
						}
					}
					if (dataLoaded)
					{
						break;
					}
					yield return null;
				}
			}
			if (!TryAddSvgImportGroup(uniqueID, spawnPosition))
			{
				UnityEngine.Debug.LogWarning("SVG drawer tile " + uniqueID + ": not all group pieces were available after download");
				StopSvgGroupLoadingWithError();
			}
			else
			{
				ShapeManager.Instance.HideLoadingIndicator();
			}
		}

		/// <summary>
		/// Downloads need both singletons and an internet connection.
		/// </summary>
		private static bool CanDownloadSvgGroupPieces()
		{
			if (SocialManager.Instance != null && HandleSocialEvents.Instance != null)
			{
				return SocialManager.Instance.m_bIsConnectedToInternet;
			}
			return false;
		}

		private static void StopSvgGroupLoadingWithError()
		{
			ShapeManager.Instance.HideLoadingIndicator();
			LanguageManager instance = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("ConnectionErrorTitle"), instance.GetTextValue("PopupContentMissingMeshData"), instance.GetTextValue("ButtonOk"), null, string.Empty);
		}

		/// <summary>
		/// Reads every "svg-piece:" tag into matching id and layout lists. A tag without exactly
		/// four fields, without an id, or with an unreadable number is logged and skipped. At least
		/// two readable pieces are needed for true.
		/// </summary>
		private static bool TryGetSvgGroupPieces(DataModelMesh meshData, out List<string> pieceIDs, out List<Vector3> layouts)
		{
			pieceIDs = null;
			layouts = null;
			if (!IsImportedSvgShape(meshData))
			{
				return false;
			}
			for (int i = 0; i < meshData.tagDatas.Count; i++)
			{
				string text = meshData.tagDatas[i].text;
				if (string.IsNullOrEmpty(text) || !text.StartsWith("svg-piece:", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string[] fields = text.Substring("svg-piece:".Length).Split('|');
				if (fields.Length != 4 || string.IsNullOrEmpty(fields[0]) || !TryParseSvgLayoutNumber(fields[1], out var layoutX) || !TryParseSvgLayoutNumber(fields[2], out var layoutY) || !TryParseSvgLayoutNumber(fields[3], out var layoutScale))
				{
					UnityEngine.Debug.LogWarning("SVG drawer tile " + meshData.uniqueID + ": ignoring a piece tag it cannot read - " + text);
					continue;
				}
				if (pieceIDs == null)
				{
					pieceIDs = new List<string>();
					layouts = new List<Vector3>();
				}
				pieceIDs.Add(fields[0]);
				layouts.Add(new Vector3(layoutX, layoutY, layoutScale));
			}
			return pieceIDs != null && pieceIDs.Count > 1;
		}

		/// <summary>
		/// "R" with the invariant culture writes a float that parses back to the same value with a
		/// '.' decimal point, whatever the device locale.
		/// </summary>
		private static string FormatSvgLayoutNumber(float value)
		{
			return value.ToString("R", CultureInfo.InvariantCulture);
		}

		private static bool TryParseSvgLayoutNumber(string text, out float value)
		{
			return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		public static bool IsHiddenSvgGroupPiece(string uniqueID)
		{
			if (string.IsNullOrEmpty(uniqueID))
			{
				return false;
			}
			return IsHiddenSvgGroupPiece(MeshManager.Instance.GetMeshData(uniqueID));
		}

		/// <summary>
		/// A piece hidden behind its group tile carries the member tag, compared without regard to
		/// case.
		/// </summary>
		public static bool IsHiddenSvgGroupPiece(DataModelMesh meshData)
		{
			if (meshData == null || meshData.tagDatas == null)
			{
				return false;
			}
			for (int i = 0; i < meshData.tagDatas.Count; i++)
			{
				if (string.Equals(meshData.tagDatas[i].text, "svg-piece-member", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Prepares one spline for a group piece. A gradient becomes its midpoint colour in place,
		/// and a hollow spline is refused. A spline whose fill fails the check gets one outline
		/// repair and a second check before it is refused.
		/// </summary>
		private static bool TryGetImportableSvgSpline(RageSpline spline)
		{
			if (spline == null)
			{
				return false;
			}
			if (spline.GetFill() == RageSpline.Fill.Gradient)
			{
				ConvertSvgGradientToSolid(spline);
			}
			if (spline.GetFill() == RageSpline.Fill.Hollow)
			{
				UnityEngine.Debug.LogWarning("SVG import: refused - the artwork is a stroke with no fill, and an imported shape is a solid");
				return false;
			}
			if (!CanSvgSplineBeFilled(spline, out var failureReason))
			{
				if (TryRepairSvgSplineOutline(spline) && CanSvgSplineBeFilled(spline, out failureReason))
				{
					UnityEngine.Debug.Log("SVG import: the outline was rebuilt from its corners so the fill completes");
					return true;
				}
				UnityEngine.Debug.LogWarning("SVG import: refused - " + failureReason);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both fill colours are set to the midpoint so the spline renders as one solid colour, and
		/// the mesh is refreshed.
		/// </summary>
		private static void ConvertSvgGradientToSolid(RageSpline spline)
		{
			Color color = Color.Lerp(spline.GetFillColor1(), spline.GetFillColor2(), 0.5f);
			spline.SetFill(RageSpline.Fill.Solid);
			spline.SetFillColor1(color);
			spline.SetFillColor2(color);
			spline.RefreshMeshInEditor();
			UnityEngine.Debug.Log("SVG import: gradient fill converted to its midpoint colour because Shaper does not support gradient materials");
		}

		/// <summary>
		/// Checks that the sampled outline forms a simple polygon. Its triangulation must have
		/// exactly n-2 triangles, and their area must match the enclosed area within 1%. Example:
		/// 10 samples need 8 triangles (24 indices); 7 triangles fail.
		/// </summary>
		private static bool CanSvgSplineBeFilled(RageSpline spline, out string failureReason)
		{
			failureReason = null;
			if (spline == null || spline.spline == null || spline.spline.points == null)
			{
				failureReason = "the path carries no spline data";
				return false;
			}
			if (spline.GetFill() == RageSpline.Fill.Hollow)
			{
				failureReason = "the shape has no fill, so there is no area to triangulate";
				return false;
			}
			if (spline.spline.points.Length < 2)
			{
				failureReason = "the outline has fewer than two control points";
				return false;
			}
			Vector2[] outline = SampleSvgSplineOutline(spline);
			if (outline.Length < 3)
			{
				failureReason = "the outline collapsed when it was sampled";
				return false;
			}
			int[] triangles = spline.Triangulator.Triangulate(outline);
			// A simple polygon with n vertices always triangulates into n-2 triangles, so fewer
			// means the outline crosses or touches itself.
			int expectedTriangles = outline.Length - 2;
			if (triangles.Length < expectedTriangles * 3)
			{
				failureReason = "the fill stopped at " + triangles.Length / 3 + " of " + expectedTriangles + " triangles, so the outline crosses or touches itself";
				return false;
			}
			// For a self-crossing outline the shoelace lobes cancel. Example: a figure eight with
			// equal lobes gives about zero and fails here.
			float enclosedArea = Mathf.Abs(SvgPolygonArea(outline));
			if (enclosedArea <= Mathf.Epsilon)
			{
				failureReason = "the outline encloses no area";
				return false;
			}
			float triangleArea = 0f;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				triangleArea += Mathf.Abs(SvgTriangleArea(outline[triangles[i]], outline[triangles[i + 1]], outline[triangles[i + 2]]));
			}
			// The triangles' absolute areas are summed and divided by the enclosed area. Example:
			// 0.98 or 1.05 falls outside the band.
			float coverage = triangleArea / enclosedArea;
			if (coverage < SVG_MIN_FILL_COVERAGE || coverage > SVG_MAX_FILL_COVERAGE)
			{
				failureReason = "the fill covers " + coverage.ToString("0.00") + " of the area the outline encloses, so it overlaps itself";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Checks that the built mesh has finite vertices and whole triangles whose indices are in
		/// range. Vertices are welded at canvas scale and connected components counted for the log.
		/// The mesh is accepted if MCut reads it as one component, or else if Geometry3Sharp can
		/// split it into pieces.
		/// </summary>
		private static bool IsSvgMeshUsableByMCut(Vector3[] meshVertices, int[] meshTriangles, out string failureReason)
		{
			failureReason = null;
			if (meshVertices == null || meshVertices.Length == 0 || meshTriangles == null || meshTriangles.Length < 3)
			{
				failureReason = "the built mesh is empty";
				return false;
			}
			if (meshTriangles.Length % 3 != 0)
			{
				failureReason = "the built mesh has " + meshTriangles.Length + " indices, which is not a whole number of triangles";
				return false;
			}
			Vector3[] canvasVertices = new Vector3[meshVertices.Length];
			Dictionary<ValueTuple<long, long, long>, int> weldedIndexByKey = new Dictionary<ValueTuple<long, long, long>, int>(meshVertices.Length);
			int[] weldedIndices = new int[meshVertices.Length];
			int weldedCount = 0;
			for (int i = 0; i < meshVertices.Length; i++)
			{
				Vector3 vertex = meshVertices[i];
				if (float.IsNaN(vertex.x) || float.IsNaN(vertex.y) || float.IsNaN(vertex.z) || float.IsInfinity(vertex.x) || float.IsInfinity(vertex.y) || float.IsInfinity(vertex.z))
				{
					failureReason = "vertex " + i + " is not a finite position";
					return false;
				}
				Vector3 canvasVertex = vertex * SVG_MCUT_CANVAS_SCALE;
				canvasVertices[i] = canvasVertex;
				// The weld key is each canvas coordinate divided by 1E-05 and rounded. Points
				// rounding to the same cell share an index; two points that are very close can
				// still land in neighbouring cells.
				ValueTuple<long, long, long> key = new ValueTuple<long, long, long>((long)Math.Round(canvasVertex.x / SVG_MCUT_WELD_GRID), (long)Math.Round(canvasVertex.y / SVG_MCUT_WELD_GRID), (long)Math.Round(canvasVertex.z / SVG_MCUT_WELD_GRID));
				if (!weldedIndexByKey.TryGetValue(key, out var weldedIndex))
				{
					weldedIndex = weldedCount++;
					weldedIndexByKey.Add(key, weldedIndex);
				}
				weldedIndices[i] = weldedIndex;
			}
			int[] componentParents = new int[weldedCount];
			// Union-find with path halving: each step points a node at its grandparent.
			int FindComponentRoot(int node)
			{
				while (componentParents[node] != node)
				{
					componentParents[node] = componentParents[componentParents[node]];
					node = componentParents[node];
				}
				return node;
			}
			void JoinComponents(int left, int right)
			{
				int leftRoot = FindComponentRoot(left);
				int rightRoot = FindComponentRoot(right);
				if (leftRoot != rightRoot)
				{
					componentParents[rightRoot] = leftRoot;
				}
			}
			for (int j = 0; j < weldedCount; j++)
			{
				componentParents[j] = j;
			}
			List<int> keptTriangleFirstCorners = new List<int>(meshTriangles.Length / 3);
			for (int k = 0; k < meshTriangles.Length; k += 3)
			{
				int corner0 = meshTriangles[k];
				int corner1 = meshTriangles[k + 1];
				int corner2 = meshTriangles[k + 2];
				if (corner0 < 0 || corner0 >= meshVertices.Length || corner1 < 0 || corner1 >= meshVertices.Length || corner2 < 0 || corner2 >= meshVertices.Length)
				{
					failureReason = "triangle " + k / 3 + " indexes a vertex that does not exist";
					return false;
				}
				int welded0 = weldedIndices[corner0];
				int welded1 = weldedIndices[corner1];
				int welded2 = weldedIndices[corner2];
				// Triangles with two corners in the same welded cell have no area and are skipped.
				// All three corners of a kept triangle are joined, so one corner is enough to find
				// its component later.
				if (welded0 != welded1 && welded1 != welded2 && welded0 != welded2)
				{
					keptTriangleFirstCorners.Add(welded0);
					JoinComponents(welded0, welded1);
					JoinComponents(welded1, welded2);
				}
			}
			if (keptTriangleFirstCorners.Count == 0)
			{
				failureReason = "all " + meshTriangles.Length / 3 + " triangles collapse to nothing once vertices are welded";
				return false;
			}
			HashSet<int> componentRoots = new HashSet<int>();
			for (int l = 0; l < keptTriangleFirstCorners.Count; l++)
			{
				componentRoots.Add(FindComponentRoot(keptTriangleFirstCorners[l]));
			}
			UnityEngine.Debug.Log("SVG import: at canvas scale the built solid welds to " + weldedCount + " vertices and " + keptTriangleFirstCorners.Count + " triangles with area, forming " + componentRoots.Count + " connected components");
			MCutController mCut = MCutController.Instance;
			// MCut is given the unscaled vertices; the split fallback below uses the canvas-scaled
			// copy.
			if (mCut != null && mCut.IsSingleConnectedComponent_Triangulated(meshVertices, meshTriangles))
			{
				UnityEngine.Debug.Log("SVG import: MCut reads the built solid as a single connected component");
				return true;
			}
			if (!Geometry3SharpLibHelper.ConvertMeshDataToDMeshes(new List<Vector3>(canvasVertices), new List<int>(meshTriangles), out var pieces) || pieces == null || pieces.Count == 0)
			{
				failureReason = "MCut cannot read it as one connected component and it cannot be split into pieces either, so every cut on it would silently do nothing";
				return false;
			}
			UnityEngine.Debug.Log("SVG import: the built solid splits into " + pieces.Count + " pieces - MCut will treat it as that many cut inputs");
			return true;
		}

		/// <summary>
		/// Adds a mesh built from contours as a new shape. It has no spline points, handles or
		/// attachments, one colour tag, and the caller's tags. Its welded and split arrays are
		/// separate copies of the built arrays.
		/// </summary>
		private static void AddSvgSolidShape(string fileName, Vector3[] meshVertices, int[] meshTriangles, Vector2[] meshUVs, Color fillColor, string[] aTags, bool bIsInDrawer)
		{
			if (!IsSvgMeshUsableByMCut(meshVertices, meshTriangles, out var failureReason))
			{
				int vertexCount = ((meshVertices != null) ? meshVertices.Length : 0);
				int triangleCount = ((meshTriangles != null) ? (meshTriangles.Length / 3) : 0);
				ShowSvgImportFailure((SvgImportError)306, failureReason + " - " + vertexCount + " verts, " + triangleCount + " tris");
				return;
			}
			DataModelMesh newMesh = new DataModelMesh
			{
				isOnServer = false,
				isInDrawer = bIsInDrawer,
				uniqueID = SocialManager.Instance.GenerateGUID(),
				meshName = fileName,
				isBaseDataLoaded = true,
				modificationDate = DateTime.Now
			};
			newMesh.SetLocalisedName(fileName);
			// The mesh's own id is passed where the import id goes, and countsAsImport is true, so
			// this shape counts toward the allowance.
			StampSvgShapeForShapePack(newMesh, newMesh.uniqueID, countsAsImport: true);
			StampSvgColorsForShapePack(newMesh, fillColor);
			newMesh.isFilled = true;
			newMesh.points = new Vector3[0];
			newMesh.controls = new Vector3[0];
			newMesh.natural = new bool[0];
			newMesh.attachmentPoints = new Vector3[0];
			newMesh.attachmentRotations = new Vector3[0];
			if (aTags != null)
			{
				string[] tags = aTags;
				foreach (string text in tags)
				{
					DataModel.DataModelTag dataModelTag = new DataModel.DataModelTag();
					dataModelTag.text = text;
					dataModelTag.userID = SocialManager.Instance.m_nUserID;
					dataModelTag.languageCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
					if (!CyneRa.Helper.DesignActionHelper.TagExists(in newMesh.tagDatas, in dataModelTag))
					{
						newMesh.tagDatas.Add(dataModelTag);
					}
				}
			}
			MeshManager.Instance.AddMeshData(newMesh);
			newMesh.vertices = meshVertices;
			newMesh.triangles = meshTriangles;
			// Clone gives separate arrays, so editing the split or welded copies leaves the base
			// arrays unchanged.
			newMesh.trianglesWeldedVerts = (int[])meshTriangles.Clone();
			newMesh.uv = meshUVs;
			newMesh.vertexCount = meshVertices.Length;
			newMesh.splitVertices = (Vector3[])meshVertices.Clone();
			newMesh.splitTriangles = (int[])meshTriangles.Clone();
			newMesh.splitUVs = (Vector2[])meshUVs.Clone();
			newMesh.Save();
			if (bIsInDrawer)
			{
				AddSvgShapeToShapePack(newMesh.uniqueID);
			}
			MarkNextCanvasStepAsDrawnShape(bIsInDrawer);
			// The shape goes to the origin, then gets its colour and is set down on the grid
			// plane.
			ViewShape viewShape = ShapeManager.Instance.AddAndSelectShape(Vector3.zero, newMesh.uniqueID, true, false, false, false, -1f, false, null);
			if (viewShape != null)
			{
				ApplySvgShapeColor(viewShape, fillColor);
				PlaceSvgShapeOnGridPlane(viewShape);
			}
			ShapeExplorer.Instance.Close();
			LanguageManager instance = LanguageManager.Instance;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle52"), instance.GetTextValue("PopupContent37"), instance.GetTextValue("ButtonOk"), null, "");
		}

		/// <summary>
		/// Rebuilds the spline as straight segments through the corners of its sampled outline,
		/// with zero handles, width 1 and one vertex per corner. It does nothing when the result
		/// would be the same straight polygon it already is (same corner count and no curves), or
		/// when fewer than 3 corners remain.
		/// </summary>
		private static bool TryRepairSvgSplineOutline(RageSpline spline)
		{
			if (spline == null || spline.spline == null || spline.spline.points == null || spline.spline.points.Length < 3)
			{
				return false;
			}
			Vector2[] outline = SampleSvgSplineOutline(spline);
			if (outline.Length < 3)
			{
				return false;
			}
			List<Vector2> corners = ReduceSvgOutlineToCorners(outline);
			if (corners.Count < 3)
			{
				return false;
			}
			if (corners.Count == spline.spline.points.Length && SvgSplineHasNoCurves(spline))
			{
				return false;
			}
			Vector3[] cornerPoints = new Vector3[corners.Count];
			Vector3[] controls = new Vector3[corners.Count * 2];
			bool[] natural = new bool[corners.Count];
			float[] widths = new float[corners.Count];
			for (int cornerIndex = 0; cornerIndex < corners.Count; cornerIndex++)
			{
				cornerPoints[cornerIndex] = new Vector3(corners[cornerIndex].x, corners[cornerIndex].y, 0f);
				controls[cornerIndex * 2] = Vector3.zero;
				controls[cornerIndex * 2 + 1] = Vector3.zero;
				natural[cornerIndex] = false;
				widths[cornerIndex] = 1f;
			}
			spline.spline = new RageCurve(cornerPoints, controls, natural, widths);
			spline.styleLocalVertexCount = true;
			spline.SetVertexCount(cornerPoints.Length);
			spline.RefreshMesh();
			return true;
		}

		/// <summary>
		/// Reduces a sampled outline to its corners with a tolerance of 0.0001 of the bounding box
		/// diagonal. Near-duplicate neighbours are merged, trailing points equal to the first are
		/// dropped, and points within tolerance of the chord between their neighbours are removed
		/// until nothing changes, keeping at least 3. Example: with a diagonal of 100 the tolerance
		/// is 0.01, so (5, 0.005) between (0,0) and (10,0) is removed.
		/// </summary>
		private static List<Vector2> ReduceSvgOutlineToCorners(Vector2[] outline)
		{
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			for (int i = 0; i < outline.Length; i++)
			{
				if (outline[i].x < minX)
				{
					minX = outline[i].x;
				}
				if (outline[i].x > maxX)
				{
					maxX = outline[i].x;
				}
				if (outline[i].y < minY)
				{
					minY = outline[i].y;
				}
				if (outline[i].y > maxY)
				{
					maxY = outline[i].y;
				}
			}
			float diagonal = new Vector2(maxX - minX, maxY - minY).magnitude;
			if (diagonal <= Mathf.Epsilon)
			{
				return new List<Vector2>();
			}
			float tolerance = diagonal * 0.0001f;
			List<Vector2> corners = new List<Vector2>(outline.Length);
			for (int j = 0; j < outline.Length; j++)
			{
				if (corners.Count == 0 || !((outline[j] - corners[corners.Count - 1]).sqrMagnitude <= tolerance * tolerance))
				{
					corners.Add(outline[j]);
				}
			}
			while (corners.Count > 3 && (corners[corners.Count - 1] - corners[0]).sqrMagnitude <= tolerance * tolerance)
			{
				corners.RemoveAt(corners.Count - 1);
			}
			bool removedAny = true;
			while (removedAny && corners.Count > 3)
			{
				removedAny = false;
				int index = 0;
				while (index < corners.Count && corners.Count > 3)
				{
					Vector2 previous = corners[(index - 1 + corners.Count) % corners.Count];
					Vector2 current = corners[index];
					Vector2 chord = corners[(index + 1) % corners.Count] - previous;
					float chordLength = chord.magnitude;
					// The distance from the current point to the line through its neighbours is
					// the cross product divided by the chord length. A chord within tolerance
					// means the neighbours coincide, so the point between them is kept.
					if (!(chordLength <= tolerance) && !(Mathf.Abs(chord.x * (current.y - previous.y) - chord.y * (current.x - previous.x)) / chordLength > tolerance))
					{
						corners.RemoveAt(index);
						removedAny = true;
					}
					else
					{
						index++;
					}
				}
			}
			return corners;
		}

		/// <summary>
		/// True only when every point has zero in and out handles.
		/// </summary>
		private static bool SvgSplineHasNoCurves(RageSpline spline)
		{
			RageSplinePoint[] points = spline.spline.points;
			foreach (RageSplinePoint rageSplinePoint in points)
			{
				if (rageSplinePoint.inCtrl != Vector3.zero || rageSplinePoint.outCtrl != Vector3.zero)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A spline with no curves is sampled once per control point, a curved one at its vertex
		/// count, at t = i/n without repeating t = 1. Fewer than 3 samples gives an empty array.
		/// </summary>
		private static Vector2[] SampleSvgSplineOutline(RageSpline spline)
		{
			int sampleCount = (SvgSplineHasNoCurves(spline) ? spline.spline.points.Length : spline.GetVertexCount());
			if (sampleCount < 3)
			{
				return new Vector2[0];
			}
			Vector2[] samples = new Vector2[sampleCount];
			for (int i = 0; i < sampleCount; i++)
			{
				Vector3 point = spline.spline.GetPoint((float)i / (float)sampleCount);
				samples[i] = new Vector2(point.x, point.y);
			}
			return samples;
		}

		/// <summary>
		/// Shoelace formula on 2D points, positive for anticlockwise outlines; CanSvgSplineBeFilled
		/// uses its absolute value.
		/// </summary>
		private static float SvgPolygonArea(Vector2[] points)
		{
			float twiceArea = 0f;
			int index = 0;
			int previousIndex = points.Length - 1;
			for (; index < points.Length; index++)
			{
				twiceArea += points[previousIndex].x * points[index].y - points[index].x * points[previousIndex].y;
				previousIndex = index;
			}
			return twiceArea * 0.5f;
		}

		/// <summary>
		/// Signed area of a triangle, positive when a, b, c run anticlockwise. Example:
		/// (0,0),(1,0),(0,1) gives 0.5.
		/// </summary>
		private static float SvgTriangleArea(Vector2 a, Vector2 b, Vector2 c)
		{
			return 0.5f * ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x));
		}

		/// <summary>
		/// Events are sent as "SVGImport:" plus the outcome, and only when SocialManager exists.
		/// </summary>
		private static void HitSvgImportFunnelEvent(string outcome)
		{
			if (SocialManager.Instance != null)
			{
				SocialManager.Instance.HitFunnelEvent("SVGImport:" + outcome);
			}
		}

		/// <summary>
		/// Logs the numeric code and its name, sets the flag that stops ImportAndReportOutcome from
		/// sending a second event, sends "Fail:" plus the enum name, and shows a popup with the
		/// numeric code. Example: NothingDrawable sends "SVGImport:Fail:NothingDrawable".
		/// </summary>
		private static void ShowSvgImportFailure(SvgImportError code, string detail)
		{
			UnityEngine.Debug.Log("SVG import failed - code " + (int)code + " (" + code.ToString() + "): " + detail);
			_svgImportFailureReported = true;
			HitSvgImportFunnelEvent("Fail:" + code);
			LanguageManager instance = LanguageManager.Instance;
			string message = instance.GetTextValue("PopupContentSvgImportFailed") + "\n" + instance.GetTextValue("PopupLabelErrorCode") + " " + (int)code;
			PopupManager.Instance.ShowInfoPopup(instance.GetTextValue("PopupTitle50"), message, instance.GetTextValue("ButtonOk"), null, "");
		}
	}
}
