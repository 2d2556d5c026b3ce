/*
 * Collects fixed string, byte and int values for PIIM attributes: series modalities, photometric
 * interpretations, shapes, line styles, units, LUT kinds, display sizing and image type flags.
 * Being const, each value is compiled into the assemblies that use it, so changing one needs those
 * rebuilt.
 */
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Base.InformationModels.Piim
{
	/// <summary>
	/// Various constants for PIIM 
	/// </summary>
	[ControlledByTqt("This private class/interface will become public. Breaking changes need review by TQT.")]
	public sealed class PMSPIIMValues
	{
		/// <summary>
		/// PR, SR and KO are the DICOM modality codes for presentation state, structured report and
		/// key object selection series.
		/// </summary>
		public const string PRESENTATION_SERIES_MODALITY = "PR";

		public const string SRDOCUMENT_SERIES_MODALITY = "SR";

		public const string KOSDOCUMENT_SERIES_MODALITY = "KO";

		/// <summary>
		/// Under DICOM photometric interpretation, MONOCHROME1 shows the lowest value as white and
		/// MONOCHROME2 shows it as black.
		/// </summary>
		public const string MONOCHROME1 = "MONOCHROME1";

		public const string MONOCHROME2 = "MONOCHROME2";

		/// <summary>
		/// Contains a space, unlike the other photometric values, so it must be compared exactly as
		/// written.
		/// </summary>
		public const string PALETTECOLOR = "PALETTE COLOR";

		public const string RGB = "RGB";

		public const string HSV = "HSV";

		public const string ARGB = "ARGB";

		public const string YBR_FULL = "YBR_FULL";

		public const string YBR_FULL_422 = "YBR_FULL_422";

		public const string YBR_PARTIAL_422 = "YBR_PARTIAL_422";

		public const string YBR_ICT = "YBR_ICT";

		public const string YBR_RCT = "YBR_RCT";

		public const string RECTANGULAR_SHAPE = "RECTANGULAR";

		public const string CIRCULAR_SHAPE = "CIRCULAR";

		public const string POLYGONAL_SHAPE = "POLYGONAL";

		public const string BITMAP = "BITMAP";

		/// <summary>
		/// G and R match the DICOM overlay type codes for graphics and region of interest.
		/// </summary>
		public const string GRAPHICS_OVERLAY = "G";

		public const string ROI_OVERLAY = "R";
		
		/// <summary>
		/// Sixteen matches the number of repeating DICOM overlay groups, 6000 to 601E in steps of
		/// 2.
		/// </summary>
		public const int MAX_OVERLAYS = 16;

		public const string RECTANGLE = "RECTANGLE";

		public const string ANGLE = "ANGLE";

		public const string POLYGON = "POLYGON";

		public const string POINT = "POINT";

		public const string POLYLINE = "POLYLINE";

		public const string CIRCLE = "CIRCLE";

		public const string ELLIPSE = "ELLIPSE";

		public const string INTERPOLATED = "INTERPOLATED";

		public const string CONTOUR = "CONTOUR";

		public const string IMAGE_RECTANGLE = "IMAGE_RECTANGLE";

		public const string SOLID = "SOLID";

		public const string DOTTED = "DOTTED";

		public const string DASHED = "DASHED";

		public const string DASHEDDOTTED = "DASHEDDOTTED";

		public const string NONE = "NONE";

		public const string ARROW = "ARROW";

		public const string DOT = "DOT";

		public const string TEXT = "TEXT";

		public const string MEASUREMENT = "MEASUREMENT";

		public const string MM = "MM";

		public const string CM = "CM";

		public const string PIXEL = "PIXEL";

		/// <summary>
		/// Area units are the linear unit followed by *2; for example, MM*2 stands for square
		/// millimetres.
		/// </summary>
		public const string MM_2 = "MM*2";

		public const string CM_2 = "CM*2";

		public const string PIXEL_2 = "PIXEL*2";

		public const string DEGREES = "DEGREES";

		public const string HF = "HF";

		public const string POLYLINELENGTH = "POLYLINELENGTH";

		public const string ANGLESIZE = "ANGLESIZE";

		public const string AFL_LENGTH = "AFL_LENGTH";

		public const string ASL_LENGTH = "ASL_LENGTH";

		public const string CONTOURDENSITY = "CONTOURDENSITY";

		public const string CONTOURAREASIZE = "CONTOURAREASIZE";

		public const string CONTOURMPV = "CONTOURMPV";

		public const string POINTPIXELVALUE = "POINTPIXELVALUE";

		public const string LEFT = "LEFT";

		public const string RIGHT = "RIGHT";

		public const string CENTER = "CENTER";

		public const string LINEARMODALITY = "LINEARMODALITY";

		public const string NL_MODALITY = "NL_MODALITY";

		public const string LINEARVOI = "LINEARVOI";

		public const string NONLINEARVOI = "NONLINEARVOI";

		public const string L_PRESENTATION = "L_PRESENTATION";

		public const string NL_PRESENTATION = "NL_PRESENTATION";

		public const string SIGMOID = "SIGMOID";

		public const string LINEAR = "LINEAR";

		public const string SMOOTH = "SMOOTH";

		public const string LOG = "LOG";

		public const string LIN = "LIN";

		public const string OVERLAY = "OVERLAY";

		public const string ELSEWHERE = "ELSEWHERE";

		public const string LOCAL = "LOCAL";

		/// <summary>
		/// US is the DICOM rescale type for unspecified, not a unit.
		/// </summary>
		public const string RESCALE_US = "US";

		public const string REPLICATE = "REPLICATE";

		public const string INTERPOLATE = "INTERPOLATE";

		public const string BI_CUBIC = "BI_CUBIC";

		/// <summary>
		/// SCALE TO FIT and TRUE SIZE keep their spaces, as in the DICOM presentation size mode
		/// values.
		/// </summary>
		public const string SCALE_TO_FIT = "SCALE TO FIT";

		public const string TRUE_SIZE = "TRUE SIZE";

		public const string MAGNIFY = "MAGNIFY";

		public const string IDENTITY = "IDENTITY";

		public const string INVERSE = "INVERSE";

		public const string YES = "YES";

		public const string NO = "NO";

		/// <summary>
		/// 0 and 1 follow DICOM planar configuration: 0 stores all samples of a pixel together, and
		/// 1 stores each colour plane whole.
		/// </summary>
		public const byte PIXEL_INTERLEAVED = 0;

		public const byte PLANE_INTERLEAVED = 1;

		/// <summary>
		/// A two-character string, not a number; 01 marks that lossy compression was applied.
		/// </summary>
		public const string WAS_LOSSY_COMPRESSED = "01";

		public const string ORIGINAL_IMAGE      = "ORIGINAL";

		public const string DERIVED_IMAGE       = "DERIVED";

		public const string PRIMARY_IMAGE       = "PRIMARY";

		public const string SECONDARY_IMAGE     = "SECONDARY";

		/// <summary>
		/// Same string as RGB above, so the two constants compare equal.
		/// </summary>
		public const string ColorScaleModeRgb	= "RGB";
		
		public const string ColorScaleModeHls	= "HLS";
	}
}
