// Stand-in for MagiCAD's Revit helper library (Progman.RevitCommonUtils): makes a product's family
// in the document, inside the caller's open transaction, from what CProductDataSettings read from
// the QPD stream. The family is named RfaName and gets a type named after the product that holds
// its part class in "MC Product Class". A ventilation product is a duct terminal with the instance
// parameter "MC Ventilation Flow" and an HVAC connector for each connection port: a kitchen hood
// blows out into a return air system, any other ventilation product takes air in from a supply air
// system. Other products are mechanical equipment. A family or type of that name already in the
// document is reused. Families are not built from the template folder here.
using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using MagiQpd;
using MagiQpdSrv;

namespace Progman.RevitCommonUtils
{
    public class CFamilyCreator
    {
        private readonly Document document;

        public CFamilyCreator(Application application, Document document, string templateFolder)
        {
            this.document = document;
        }

        public COperationResult CreateFamily(CProductDataSettings settings, Transaction transaction, ref FamilySymbol familySymbol)
        {
            COperationResult result = new COperationResult();
            if (transaction.GetStatus() != TransactionStatus.Started)
            {
                return result.Fail(settings.RfaName, "The transaction is not started.");
            }

            if (settings.PartClass == partClassId.PCId_notYetInitialized)
            {
                return result.Fail(settings.ProductID, "The product data does not hold the product.");
            }

            if (string.IsNullOrWhiteSpace(settings.RfaName))
            {
                return result.Fail(settings.ProductID, "The family has no name.");
            }

            Family family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>()
                .FirstOrDefault(f => f.Name.Equals(settings.RfaName, StringComparison.OrdinalIgnoreCase)) ?? NewFamily(settings);
            familySymbol = family.GetFamilySymbolIds().Select(document.GetElement).OfType<FamilySymbol>()
                .FirstOrDefault(s => s.Name == settings.ProductID) ?? NewSymbol(family, settings);
            return result;
        }

        private Family NewFamily(CProductDataSettings settings)
        {
            if (CProductSearch.disciplineOfPartClass(settings.PartClass) != disciplineId.MMId_VentilationDiscipline)
            {
                return new Family(document, settings.RfaName, BuiltInCategory.OST_MechanicalEquipment);
            }

            Family family = new Family(document, settings.RfaName, BuiltInCategory.OST_DuctTerminal);
            family.InstanceParameters.Add("MC Ventilation Flow", StorageType.Double);
            bool extract = settings.PartClass == partClassId.PCId_KitchenHood;
            foreach (CConnectionPortSizes port in settings.PortSizes)
            {
                family.Connectors.Add(new Connector(ConnectorType.End, Domain.DomainHvac,
                    extract ? DuctSystemType.ReturnAir : DuctSystemType.SupplyAir,
                    extract ? FlowDirectionType.Out : FlowDirectionType.In));
            }

            return family;
        }

        private static FamilySymbol NewSymbol(Family family, CProductDataSettings settings)
        {
            FamilySymbol symbol = new FamilySymbol(family, settings.ProductID);
            symbol.AddParameter(CSharedParamId.EWA_PRODUCT_CLASS.Name, StorageType.Integer).Set((int)settings.PartClass);
            return symbol;
        }
    }
}
