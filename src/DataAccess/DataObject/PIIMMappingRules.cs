/*
 * Picks which of several candidate type definitions fits a nested data object by reading string
 * attributes of that object. SelectNestedObjectType wraps the object in one rules instance and
 * tries each candidate name in list order through IsValidNestedObjectType. That method pairs each
 * known type name with an expected string in a given tag. TagWithValue reads those tags through
 * PBDU and keeps the last tag and its value in two fields, so consecutive checks against one tag
 * read the attribute once.
 */
using System;
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

using PBDU = Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess.DataObjectToolkit;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	/// <summary>
	/// extra rules for nested objects requiring access to the actual data
	/// </summary>
	public class PIIMMappingRules
	{
		/// <summary>
		/// String last read for cacheTag, or null when that tag is absent or not an IString; the
		/// Text rule reads this field directly.
		/// </summary>
		private string cacheStringValue = null;
		/// <summary>
		/// Starts at a tag no rule asks for, so the first TagWithValue call always reads the
		/// attribute.
		/// </summary>
		private uint cacheTag = 0xffffffff;
		private IDataObject dataObject;

		public PIIMMappingRules(IDataObject obj)
		{
			dataObject = obj;
		}

		public static string SelectNestedObjectType(IList possibleDefs, IDataObject dataObject)
		{
			int listLength = possibleDefs.Count;
			string type;
			// One instance serves every candidate, so the tag cache carries over from one
			// candidate to the next.
			PIIMMappingRules extraRules = new PIIMMappingRules(dataObject);

			for (int i = 0; i < listLength; i++)
			{
				// Each entry must be an IDataObjectTypeDefinition or the cast throws; the first
				// passing name wins, so list order decides, and an empty list or no match gives
				// null.
				type = ((IDataObjectTypeDefinition) possibleDefs[i]).Name;
				if (extraRules.IsValidNestedObjectType(type))
				{
					return type;
				}
			}
			return null;
		}

		private bool IsValidNestedObjectType(string type)
		{
			// Each clause compares the name case-insensitively and only then, by short-circuiting,
			// reads a tag; an unlisted name is never valid. In the Text clause the null test runs
			// right after TagWithValue for the same tag, so it means that tag is missing or not a
			// string; moved ahead of that call it would test whichever tag was cached last. The
			// two series-reference rules test the same attribute's presence oppositely, so exactly
			// one of them passes for any object.
			if (((string.Compare(type, "LinearModalityGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "LINEARMODALITY"))
				|| ((string.Compare(type, "NonLinearModalityGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "NL_MODALITY"))
				|| ((string.Compare(type, "LinearVOIGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "LINEARVOI"))
				|| ((string.Compare(type, "NonLinearVOIGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "NONLINEARVOI"))
				|| ((string.Compare(type, "LinearPresentationGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "L_PRESENTATION"))
				|| ((string.Compare(type, "NonLinearPresentationGLTrafo", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011077, "NL_PRESENTATION"))
				|| ((string.Compare(type, "GraphicOverlayPlane", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x60000040, "G"))
				|| ((string.Compare(type, "ROIOverlayPlane", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x60000040, "R"))
				|| ((string.Compare(type, "LogSubtraction", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011037, "LOG"))
				|| ((string.Compare(type, "LinearSubtraction", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011037, "LIN"))
				|| ((string.Compare(type, "OverlayOperation", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011037, "OVERLAY"))
				|| ((string.Compare(type, "Text", StringComparison.OrdinalIgnoreCase) == 0) && (TagWithValue(0x20011064, "TEXT") || (cacheStringValue == null)))
				|| ((string.Compare(type, "MeasurementText", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011064, "MEASUREMENT"))
				|| ((string.Compare(type, "Point", StringComparison.OrdinalIgnoreCase) == 0) && (TagWithValue(0x20011056, "POINT") || TagWithValue(0x00700023, "POINT")))
				|| ((string.Compare(type, "PolyLine", StringComparison.OrdinalIgnoreCase) == 0) && (TagWithValue(0x20011056, "POLYLINE") || TagWithValue(0x00700023, "POLYLINE") || TagWithValue(0x00700023, "INTERPOLATED")))
				|| ((string.Compare(type, "Angle", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011056, "ANGLE"))
				|| ((string.Compare(type, "Polygon", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x20011056, "POLYGON"))
				|| ((string.Compare(type, "Circle", StringComparison.OrdinalIgnoreCase) == 0) && (TagWithValue(0x20011056, "CIRCLE") || TagWithValue(0x00700023, "CIRCLE")))
				|| ((string.Compare(type, "Ellipse", StringComparison.OrdinalIgnoreCase) == 0) && (TagWithValue(0x20011056, "ELLIPSE") || TagWithValue(0x00700023, "ELLIPSE")))
				|| ((string.Compare(type, "Series", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x2001106E, "Series"))
				|| ((string.Compare(type, "MRSeries", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x2001106E, "MRSeries"))
				|| ((string.Compare(type, "XRayRectangularCollimator", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x00181700, "RECTANGULAR"))
				|| ((string.Compare(type, "XRayCircularCollimator", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x00181700, "CIRCULAR"))
				|| ((string.Compare(type, "XRayPolygonalCollimator", StringComparison.OrdinalIgnoreCase) == 0) && TagWithValue(0x00181700, "POLYGONAL"))
				|| ((string.Compare(type, "InstancesPerSeriesReference", StringComparison.OrdinalIgnoreCase) == 0) && (dataObject.HasAttribute(0x0008114A)))
				|| ((string.Compare(type, "ImagesPerSeriesReference", StringComparison.OrdinalIgnoreCase) == 0) && !(dataObject.HasAttribute(0x0008114A))))
			{
				return true;
			}
			return false;
		}

		private bool TagWithValue(uint tag, string longValue)
		{
			// Only a change of tag triggers a read; in the PolyLine rule the third check reuses
			// the value the second one read.
			if (tag != this.cacheTag)
			{
				this.cacheTag = tag;

				IDataAttributeValue attr = PBDU.GetAttributeValue(this.dataObject, tag); 
				if ((attr != null) && attr is IString)
				{
					this.cacheStringValue = ((IString) attr).Value;
				}
				else
				{
					this.cacheStringValue = null;
				}
			}
			// An absent or non-string attribute never matches; otherwise comparison ignores case
			// under the invariant culture, so "series" in the data satisfies the Series rule.
			return (this.cacheStringValue != null) && (string.Compare(this.cacheStringValue, longValue, StringComparison.InvariantCultureIgnoreCase) == 0);
		}
	}
}
