/*
 * Sets the bundle's DefaultLocale entry to a new nl-NL CultureInfo whenever InitializeContents
 * runs.
 */
using System.Globalization;

using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.Properties
{
  public class DataAttributeValueDefinitionBundle : PropertyBundle
  {
    public override void InitializeContents()
    {
      this["DefaultLocale"] = new CultureInfo("nl-NL");
    }
  }
}
