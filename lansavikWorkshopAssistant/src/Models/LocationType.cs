/*
 * Provides a fixed list of five named location types, each tying a LocationTypeEnum value to its
 * display text.
 */
using System.Linq;
using System.Collections.ObjectModel;
using SyveTro.Enums;

namespace lansavik.WorkshopAssistant.Models
{
    public class LocationType
    {
        public LocationTypeEnum ID { get; }
        public string Name { get; }

        /// <summary>
        /// Private, so the five entries built in Load are the only instances.
        /// </summary>
        private LocationType(LocationTypeEnum intID, string strName)
        {
            ID = intID;
            Name = strName;
        }

        /// <summary>
        /// Scans the list in order and returns the first match, or null when the enum value has no
        /// entry.
        /// </summary>
        public static LocationType GetByID(LocationTypeEnum lteLocationType)
        {
            return LocationTypes
                .Cast<LocationType>()
                .Where(ltLocationType => ltLocationType.ID == lteLocationType)
                .FirstOrDefault();
        }

        /// <summary>
        /// Built once, when the class is first used.
        /// </summary>
        public static ObservableCollection<LocationType> LocationTypes { get; } = Load();

        private static ObservableCollection<LocationType> Load()
        {
            return new ObservableCollection<LocationType>()
            {
                new LocationType(LocationTypeEnum.Storage,"Storage"),
                new LocationType(LocationTypeEnum.Workshop,"Workshop"),
                new LocationType(LocationTypeEnum.Subcontractor,"Subcontractor"),
                new LocationType(LocationTypeEnum.ErectionSite,"Erection Site"),
                new LocationType(LocationTypeEnum.ContractOffSite,"Contract Off-Site")
            };
        }
    }
}
