/*
 * Holds the PIIM object type name string for X-ray images.
 */
namespace Zentevik.EvvaVex.Private.Base.InformationModels.Piim
{	
	public sealed class PMSPIIMObjectTypeConstants
	{
		///<summary>
		///XRayImage
		///</summary>
		public const string PIIM_XRAYIMAGE = "XRayImage";
	}
}
