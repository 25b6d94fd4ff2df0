// Stand-in for MagiCAD's plug-in models (MagiCAD.Plugins.Models): the duct systems picked for an air
// handling unit, split into its supply and extract sides. A system is known by its UniqueId, so
// picking it again replaces it. Its airflow is that of a round duct as wide as the duct is high at
// the design velocity, and its pressure drop that of its length at the design friction loss.
using System;
using System.Collections.Generic;
using System.Linq;
using MagiCAD.Plugins.MagiDefines;

namespace MagiCAD.Plugins.Models
{
    public class AirSides
    {
        public AirSide SupplyAirSide { get; } = new AirSide(EWA_SystemType.SUPPLY, EWA_SystemType.SUPPLY_RETURN);

        public AirSide ExtractAirSide { get; } = new AirSide(EWA_SystemType.EXTRACT, EWA_SystemType.EXTRACT_RETURN);

        public void AddSystem(string systemUniqueId, EWA_SystemType systemType, double lengthMeters, double heightMm)
        {
            foreach (AirSide side in new[] { SupplyAirSide, ExtractAirSide })
            {
                if (side.SystemTypes.Contains(systemType))
                {
                    side.Systems[systemUniqueId] = new AirSystem { SystemType = systemType, LengthMeters = lengthMeters, HeightMm = heightMm };
                }
            }
        }
    }

    public class AirSide
    {
        /// <summary>
        /// Metres per second in the duct and pascals per metre of duct.
        /// </summary>
        public const double DesignVelocity = 3.0;
        public const double DesignFrictionLoss = 1.0;

        internal AirSide(params EWA_SystemType[] systemTypes)
        {
            SystemTypes = systemTypes;
        }

        internal EWA_SystemType[] SystemTypes { get; }

        internal Dictionary<string, AirSystem> Systems { get; } = new Dictionary<string, AirSystem>();

        public bool SystemFound(EWA_SystemType systemType)
        {
            return Systems.Values.Any(s => s.SystemType == systemType);
        }

        public void ClearSystems()
        {
            Systems.Clear();
        }

        /// <summary>
        /// Litres per second.
        /// </summary>
        public double SumAirFlowValues()
        {
            return Systems.Values.Sum(s => DesignVelocity * Math.PI * Math.Pow(s.HeightMm / 2000.0, 2) * 1000.0);
        }

        /// <summary>
        /// Pascals.
        /// </summary>
        public double SumPressureDropValues()
        {
            return Systems.Values.Sum(s => DesignFrictionLoss * s.LengthMeters);
        }
    }

    internal class AirSystem
    {
        public EWA_SystemType SystemType;
        public double LengthMeters;
        public double HeightMm;
    }
}
