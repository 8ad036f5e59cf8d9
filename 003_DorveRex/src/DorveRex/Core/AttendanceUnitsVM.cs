/*
 * Holds the unit list for the attendance picker and reports picks through UnitSelected, where null
 * means every unit. When more than one unit is supplied, a synthetic all-units entry with an id
 * generated per instance is placed first. The initial selection is written to the backing field,
 * so no event fires for it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorveRex.Core.LocalModel;

namespace DorveRex.Core
{
    public class AttendanceUnitsVM : INotifyPropertyChanged
    {
        public event Action<Guid?> UnitSelected;
        public ObservableCollection<LocationModel> Units { get; set; }

        private LocationModel _SelectedUnit;
        public LocationModel SelectedUnit
        {
            get => _SelectedUnit;
            set
            {
                // Null and repeated selections are ignored. A unit whose Id is Guid.Empty is
                // stored without raising UnitSelected or a SelectedUnit change, but its name still
                // refreshes.
                if (_SelectedUnit != value && value != null)
                {
                    _SelectedUnit = value;
                    if (_SelectedUnit.Id != Guid.Empty)
                    {
                        if (_SelectedUnit.Id == allUnitsPlaceholderId)
                        {
                            UnitSelected?.Invoke(null);
                        }
                        else
                        {
                            UnitSelected?.Invoke(_SelectedUnit.Id);
                        }
                        NotifyPropertyChanged();
                    }
                    NotifyPropertyChanged(nameof(SelectedUnitName));
                }
            }
        }
        public string SelectedUnitName => SelectedUnit?.Name ?? AppResources.PleaseSelectAUnit;
        /// <summary>
        /// Field initializers run before the constructor body, so this id already exists when the
        /// placeholder entry is created below.
        /// </summary>
        public readonly Guid allUnitsPlaceholderId = Guid.NewGuid();
        public AttendanceUnitsVM(List<LocationModel> units)
        {
            Units = new ObservableCollection<LocationModel>();
            // units must not be null. Example: three units give four entries with the placeholder
            // selected; one unit gives just that unit, selected; none leaves SelectedUnit null and
            // the name shows the please-select text.
            if (units.Count > 1)
            {
                Units.Add(new LocationModel { Name = AppResources.AllUnits, Id = allUnitsPlaceholderId });
            }
            foreach (var u in units)
            {
                Units.Add(u);
            }
            if (units.Count > 0) _SelectedUnit = Units[0];
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, args);
            }
        }
        #endregion
    }
}
