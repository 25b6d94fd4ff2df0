/*
 * Inserts a kitchen hood into the document as an extract family instance. When the product list
 * holds a non-extract product, it also adds a supply instance and joins both in an assembly.
 * AddHood wraps the work in one transaction group, and each step runs in its own transaction
 * through the Do extension, so the group merges them into one undo step. The fields are filled in
 * order: the supply symbol is loaded first, then the extract instance is placed, and its location
 * and level then position the supply instance. On import, the extract instance goes to the hood's
 * stored position and level instead of interactive placement, and no offset is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DalneNex.Connect.Common.Models;
using DalneNex.Connect.Revit.Extensions;
using Progman.RevitCommonUtils;
using ConnectorSet = Autodesk.Revit.DB.ConnectorSet;
using Domain = Autodesk.Revit.DB.Domain;
using DuctSystemType = Autodesk.Revit.DB.Mechanical.DuctSystemType;
using Element = Autodesk.Revit.DB.Element;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using FamilyInstanceCreationData = Autodesk.Revit.Creation.FamilyInstanceCreationData;
using FlowDirectionType = Autodesk.Revit.DB.FlowDirectionType;
using Level = Autodesk.Revit.DB.Level;
using MechanicalSystem = Autodesk.Revit.DB.Mechanical.MechanicalSystem;
using UIDocument = Autodesk.Revit.UI.UIDocument;
using XYZ = Autodesk.Revit.DB.XYZ;
using RenriRix.Interfaces;
using RenriRix;

namespace DalneNex.Connect.Revit.Product.Hood
{
	public class HoodToRevit
	{
		private readonly Autodesk.Revit.ApplicationServices.Application application;
		private readonly UIDocument uiDocument;
		private readonly FamilyCreator familyCreator;
		private readonly KitchenHood kitchenHood;
		/// <summary>
		/// True places the extract instance at kitchenHood.Position on SelectedLevel; false lets
		/// the user place it.
		/// </summary>
		private readonly bool isImport;

		/// <summary>
		/// Set by PreloadSupplyProduct and read later by CreateSupplyProduct, so the preload must
		/// run first.
		/// </summary>
		private FamilySymbol supplyFamilySymbol;
		private Element extractInstance;
		private Element supplyInstance;

		public HoodToRevit(KitchenHood kitchenHood, Autodesk.Revit.ApplicationServices.Application application, UIDocument uiDocument, FamilyCreator familyCreator, bool isImport = false)
		{
			this.application = application;
			this.uiDocument = uiDocument;
			this.familyCreator = familyCreator;
			this.isImport = isImport;
			this.kitchenHood = kitchenHood;
		}

		/// <summary>
		/// If placement yields no element, the extract step throws TransactionCancelledException
		/// and the group rolls back everything, including the preloaded supply family.
		/// </summary>
		public void AddHood()
		{
			GroupTransaction.MakeTransaction(uiDocument.Document, TransactionName(), () =>
			{
				if (HasSupplyProduct())
				{
					PreloadSupplyProduct();
				}

				CreateExtractProduct();

				if (HasSupplyProduct())
				{
					CreateSupplyProduct();

					CreateAssembly();
				}
			});
		}

		private void PreloadSupplyProduct()
		{
			supplyFamilySymbol = familyCreator.Create(SupplyProduct());
		}

		private void CreateExtractProduct()
		{
			FamilySymbol extractFamilySymbol = familyCreator.Create(ExtractProduct());

			extractInstance = isImport
				                  ? PlaceInstanceToPredefinedLocation(extractFamilySymbol)
				                  : PlaceInstance(extractFamilySymbol);

			// Null means placement gave no element; the cancel exception makes the group roll back
			// and AddHood return quietly.
			if (extractInstance == null)
			{
				throw new TransactionCancelledException();
			}

			// Imported hoods take their height from Position.Z, so only interactively placed ones
			// get the bottom-level offset.
			if (!isImport) { SetOffset(kitchenHood.BottomLevelOfTheHood, extractInstance); }

			// The extract hood's outgoing return-air connectors join the selected extract system.
			SetSystems((FamilyInstance) extractInstance, DuctSystemType.ReturnAir, FlowDirectionType.Out,  kitchenHood.SelectedExtractSystem.ID);

			SetAirflow(extractInstance, kitchenHood.ExtractAirflow);
		}

		/// <summary>
		/// True when there is exactly one product whose ClassName is not "dExtractType";
		/// SingleOrDefault throws if there are more.
		/// </summary>
		private bool HasSupplyProduct()
		{
			return SupplyProduct() != null;
		}

		private void CreateSupplyProduct()
		{
			// The supply instance takes the extract instance's point and level, so extractInstance
			// must already exist.
			supplyInstance = CreateSupplyInstance(supplyFamilySymbol);

			if (!isImport) { SetOffset(kitchenHood.BottomLevelOfTheHood, supplyInstance); }

			// Incoming supply-air connectors join the selected supply system.
			SetSystems((FamilyInstance) supplyInstance, DuctSystemType.SupplyAir, FlowDirectionType.In, kitchenHood.SelectedSupplySystem.ID);

			SetAirflow(supplyInstance, kitchenHood.SupplyAirflow);
		}

		/// <summary>
		/// Groups the extract and supply instances into one assembly, named by the extract
		/// instance's category.
		/// </summary>
		private void CreateAssembly()
		{
			new Transaction(uiDocument.Document, "Create hood assembly").Do(() =>
			{
				return AssemblyInstance.Create(uiDocument.Document,
				                               new List<ElementId>()
				                               {
					                               extractInstance.Id,
					                               supplyInstance.Id
				                               },
				                               extractInstance.Category.Id);
			});
		}

		private FamilyInstance CreateSupplyInstance(FamilySymbol familySymbol)
		{
			return new Transaction(uiDocument.Document, "Create supply instance").Do(() =>
			{
				familySymbol.Activate();

				// If the location is not a point, null is passed as the placement point.
				LocationPoint extractHoodLocationPoint = extractInstance.Location as LocationPoint;

				Level extractHoodLevel = uiDocument.Document.GetElement(extractInstance.LevelId) as Level;

				return uiDocument.Document.Create.NewFamilyInstance(extractHoodLocationPoint?.Point, familySymbol, extractHoodLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
			});
		}

		/// <summary>
		/// The offset is in millimetres, as the display unit passed with it states, and is written
		/// to the free host offset parameter.
		/// </summary>
		private void SetOffset(int offset, Element instance)
		{
			new Transaction(uiDocument.Document, "Set offset").Do(() =>
				new CElementParameters(instance).setValue(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, offset, DisplayUnitType.DUT_MILLIMETERS)
			);
		}

		/// <summary>
		/// The airflow is in litres per second and is written to the "MC Ventilation Flow"
		/// parameter.
		/// </summary>
		private void SetAirflow(Element element, double airflow)
		{
			new Transaction(uiDocument.Document, "Set Airflow").Do(() =>
				new CElementParameters(element).setValue("MC Ventilation Flow", airflow, DisplayUnitType.DUT_LITERS_PER_SECOND)
			);
		}

		/// <summary>
		/// Only HVAC connectors that match both the flow direction and the duct system type are
		/// used. Each one is added to the system in its own one-item ConnectorSet, and the system
		/// is looked up again for every connector. If no connector matches, nothing is changed.
		/// </summary>
		private void SetSystems(FamilyInstance familyInstance, DuctSystemType ductSystemType, FlowDirectionType flowDirectionType, string systemId)
		{
			new Transaction(uiDocument.Document, "Set system").Do(() =>
				familyInstance.MEPModel.ConnectorManager.Connectors
				              .Cast<Connector>()
				              .Where(connector => connector.Domain == Domain.DomainHvac &&
				                                  connector.Direction == flowDirectionType &&
				                                  connector.DuctSystemType == ductSystemType)
				              .ToList()
				              .ForEach(connector =>
				              {
					              var connectorSet = new ConnectorSet();
					              connectorSet.Insert(connector);
					              GetSystem(systemId)?.Add(connectorSet);
				              })
			);
		}

		/// <summary>
		/// Matches systemId against each mechanical system's UniqueId; Single throws unless exactly
		/// one matches.
		/// </summary>
		private MechanicalSystem GetSystem(string systemId)
		{
			return new FilteredElementCollector(uiDocument.Document)
			       .WherePasses(new ElementClassFilter(typeof(MechanicalSystem)))
			       .ToElements()
			       .Cast<MechanicalSystem>()
			       .Single(system => system.UniqueId == systemId);
		}

		private IEnumerable<IProductData> ProductDatas()
		{
			return kitchenHood.SelectionToolProductDatas.ProductDataList;
		}

		private string TransactionName()
		{
			// The group name uses the extract product's family name, for example "Insert ABC".
			return $"Insert {RfaNameFormatter.GetRfaName(ExtractProduct(), uiDocument)}";
		}

		private IProductData SupplyProduct()
		{
			return ProductDatas().SingleOrDefault(p => p.ClassName != "dExtractType");
		}

		private IProductData ExtractProduct()
		{
			// Single requires exactly one product with ClassName "dExtractType", or it throws.
			return ProductDatas().Single(pd => pd.ClassName == "dExtractType");
		}

		private Element PlaceInstance(FamilySymbol familySymbol)
		{
			CInstanceCreator placer = new CInstanceCreator(application, uiDocument, familySymbol);
			List<Element> placedElements = placer.placeInstances(true);

			if (placedElements == null)
			{
				return null;
			}
			// An empty list also gives null; more than one placed element makes SingleOrDefault
			// throw.
			return placedElements.SingleOrDefault();
		}

		private FamilyInstance PlaceInstanceToPredefinedLocation(FamilySymbol familySymbol)
		{
			return new Transaction(uiDocument.Document, "Create hood assembly").Do(() =>
			{
				// The hood position is stored in millimetres and converted to feet, Revit's
				// internal length unit.
				XYZ point = new XYZ(MillimeterToFeet(kitchenHood.Position.X),
				                    MillimeterToFeet(kitchenHood.Position.Y),
				                    MillimeterToFeet(kitchenHood.Position.Z));

				// The level is found by comparing each Level's ElementId string with
				// SelectedLevel; Single throws unless exactly one matches.
				Level level = new FilteredElementCollector(uiDocument.Document)
				              .OfClass(typeof(Level))
				              .ToElements()
				              .Cast<Level>()
				              .Single(l => l.Id.ToString() == kitchenHood.SelectedLevel);

				var creationData = new FamilyInstanceCreationData(point,
				                                                  familySymbol,
				                                                  level,
				                                                  Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

				var creationDatas = new List<FamilyInstanceCreationData> { creationData };

				ElementId elementId = uiDocument.Document.Create.NewFamilyInstances2(creationDatas).First();

				return uiDocument.Document.GetElement(elementId) as FamilyInstance;
			});
		}

		private double MillimeterToFeet(double millimeters)
		{
			// 1 mm is 1/304.8 ft ≈ 0.00328084 ft, so 1000 mm gives 3.28084 ft.
			return millimeters * 0.00328084;
		}
	}
}
