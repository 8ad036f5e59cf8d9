/*
 * Builds the large attendance screen. Units from GetUnits feed a chain of view models (units,
 * attendance, then the private LargeVM wrapper that the page binds to). Selecting a record fills
 * LargeVM.Fields with that profile's info fields, which are fetched once per profile and kept in
 * the infoFields cache for later selections. InitializeScreen wires every command and event before
 * it creates, binds and navigates to the page.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;

using Cyvimex;

using DorveRex.Core.LocalModel;
using System.Runtime.CompilerServices;

namespace DorveRex.Core
{
    public class AttendanceVCLarge : AttendanceVCCompact
    {
        LargeVM largeVM;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DorveRex.Core.AttendanceVCLarge"/> class.
        /// </summary>
        /// <param name="viewLoader">View loader.</param>
        /// <param name="dbService">Db service.</param>
        public AttendanceVCLarge(IViewLoader viewLoader, IDBUserService dbService) : base(viewLoader, dbService)
        {

        }

        public override async Task InitializeScreen()
        {
            var units = await GetUnits();

            unitsVM = new AttendanceUnitsVM(units.ToList());
            attendanceVM = new AttendanceVM(unitsVM);
            largeVM = new LargeVM(attendanceVM);

            //Toolbar commands
            var goingBack = false;
            // Both lambdas capture the goingBack flag, and it is never reset, so the page is
            // dismissed at most once; after the first run the can-execute check also returns
            // false.
            largeVM.CancelCommand = new Command((p) =>
            {
                if (!goingBack)
                {
                    goingBack = true;
                    viewLoader.DissmisCurrentPage();
                }
            }, (p) => (!goingBack));

            await InitializeCommonProperties();

            attendanceVM.CanShowDetails = false;
            attendanceVM.RecordSelected += async (AttendanceRecordVM r) =>
            {
                if (r != null)
                {
                    // Only the first selection of a profile awaits GetInfoFields; later selections
                    // of the same profile reuse the stored list.
                    if (!infoFields.ContainsKey(r.Record.ProfileId)) //Lazy loading
                    {
                        var result = await GetInfoFields(r.Record.ProfileId);
                        infoFields[r.Record.ProfileId] = result;
                    }

                    // An empty list is published as null rather than as an empty list, so the page
                    // gets the same value as when no record is selected.
                    if (infoFields[r.Record.ProfileId].Any())
                    {
                        largeVM.Fields = infoFields[r.Record.ProfileId];
                    }
                    else
                    {
                        largeVM.Fields = null;
                    }
                }
                else
                {
                    // A null record, meaning the selection was cleared, also clears the fields.
                    largeVM.Fields = null;
                }
            };

            largeVM.ToolbarMoreSelected += UserToolbarMoreSelected;

            var inOutPage = viewLoader.CreateInOutPageLarge();
            viewLoader.BindModel(inOutPage, largeVM);
            await viewLoader.NavigateTo(inOutPage);
        }

        class LargeVM : ToolbarCommands, INotifyPropertyChanged
        {
            List<InfoFieldValue> _Fields;

            public LargeVM(AttendanceVM attendanceVM)
            {
                AttendanceVM = attendanceVM;
            }

            /// <summary>
            /// Always false, so this layout never shows profile details.
            /// </summary>
            public bool ProfileDetailsVisible => false;

            public AttendanceVM AttendanceVM { get; }

            public List<InfoFieldValue> Fields
            {
                get { return _Fields; }
                // The check compares references, so assigning the same list instance again raises
                // no PropertyChanged even if its contents changed.
                set
                {
                    if (_Fields != value)
                    {
                        _Fields = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
