/*
 * Builds a family name for a product from its Code, or from its ProductID when the code is blank,
 * with illegal characters removed. If a family with that name (compared case-insensitively) has a
 * symbol of a different part class, RenameRfa appends numbered suffixes. It stops when the name is
 * unused or when it belongs to a family with a symbol of the product's part class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenriRix.Interfaces;
using Progman.RevitCommonUtils;
using Family = Autodesk.Revit.DB.Family;
using UIDocument = Autodesk.Revit.UI.UIDocument;

namespace DalneNex.Connect.Revit.Product.Hood
{
	public class RfaNameFormatter
	{
		public static string GetRfaName(IProductData productData, UIDocument uiDocument)
		{
			string name = !string.IsNullOrWhiteSpace(productData.Code) ? productData.Code : productData.ProductID;

			StaticUtils.RemoveIllegalRfaCharacters(ref name);

			return RenameRfa(name, productData, uiDocument);
		}

		private static string RenameRfa(string name, IProductData productData, UIDocument uiDocument)
		{
			// The loop ends when no family has the candidate name, or when any symbol of a
			// same-named family has the product's PartClassID.
			if (!ValidateRfaFileName(name, productData, uiDocument))
			{
				bool nameWasfound = true;
				int counter = 1;

				while (nameWasfound)
				{
					if (!name.EndsWith("_"))
					{
						name = name + "_";
					}

					// Suffixes accumulate: "ABC" becomes "ABC_0001", then "ABC_0001_0002", then
					// "ABC_0001_0002_0003".
					name = $"{name}{counter:0000}";
					counter++;

					List<Family> families = new FilteredElementCollector(uiDocument.Document)
					                        .WherePasses(new ElementClassFilter(typeof(Family)))
					                        .Cast<Family>()
					                        .Where(family => family.Name.ToLower().Equals(name.ToLower()))
					                        .ToList();

					if (families.Any())
					{
						foreach (Family family in families)
						{
							foreach (ElementId elementId in family.GetFamilySymbolIds())
							{
								Element element = uiDocument.Document.GetElement(elementId);

								int partClassId = 0;

								new CElementParameters(element).tryGetValue((CParamId) MagiParamId.PART_CLASS_ID, ref partClassId);

								if (partClassId == productData.PartClassID)
								{
									nameWasfound = false;
								}
							}
						}
					}
					else
					{
						nameWasfound = false;
					}
				}
			}

			return name;
		}

		/// <summary>
		/// Returns true when no family has the name, or when every symbol of each same-named family
		/// reports the product's PartClassID. A single mismatch returns false.
		/// </summary>
		private static bool ValidateRfaFileName(string name, IProductData productData, UIDocument uiDocument)
		{
			List<Family> families = new FilteredElementCollector(uiDocument.Document)
			                        .WherePasses(new ElementClassFilter(typeof(Family)))
			                        .Cast<Family>()
			                        .Where(family => family.Name.ToLower().Equals(name.ToLower()))
			                        .ToList();

			if (families.Any())
			{
				foreach (Family family in families)
				{
					foreach (ElementId elementId in family.GetFamilySymbolIds())
					{
						CElementParameters elementParameters = new CElementParameters(uiDocument.Document.GetElement(elementId));

						int partClassId = 0;

						elementParameters.tryGetValue((CParamId)MagiParamId.PART_CLASS_ID, ref partClassId);

						if (partClassId != productData.PartClassID)
						{
							return false;
						}
					}
				}
			}

			return true;
		}
	}
}
