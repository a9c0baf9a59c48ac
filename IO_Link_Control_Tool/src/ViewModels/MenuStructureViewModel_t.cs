/*
 * Turns a loaded IO-Link device description into element view models for a parameter screen, and
 * holds the input for a hand-built ISDU request. Assigning Port subscribes to its IoddChanged
 * event. When a description is present, one menu tree per user role (Admin, Observer, Service) is
 * built into OriginalCollections, along with a flat list of all variables. The selected role's
 * tree is then copied into SelectedMenuCollection. SelectedMenuChanged fills MenuElements and
 * Commands from one menu's children through CreateElementViewModel, which hands editable
 * parameters to CreateParameterViewModel. ParameterViewState chooses whether refreshes and
 * selection queries work on the menu elements or on the flat list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.ControlTool.Shared.ValueConverters;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IOLink.IODD.Datatypes;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.IO_Link_Control_Tool.Resources;
using SolvoTra.ControlTool.Shared.Types;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    /// <summary>
    /// The class is binary-serializable, but its collections are marked NonSerialized through the
    /// field: target, so they are left out. They are readonly, so their instances are never
    /// replaced, only cleared and refilled, and bindings to them stay valid.
    /// </summary>
    [Serializable]
    public sealed class MenuStructureViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// One menu list per user role, filled by InitializeMenuStructures each time a device
        /// description arrives. Changing the role swaps in the matching prebuilt list instead of
        /// rebuilding it from the description.
        /// </summary>
        [field: NonSerialized]
        private readonly Dictionary<UserRole, List<MenuViewModel_t>> _originalCollections = new Dictionary<UserRole, List<MenuViewModel_t>>();
        /// <summary>
        /// Top-level menus of the current role. SetStructuredMenu refills it from
        /// OriginalCollections.
        /// </summary>
        [field: NonSerialized]
        private readonly ObservableCollection<MenuViewModel_t> _selectedMenuCollection = new ObservableCollection<MenuViewModel_t>();
        /// <summary>
        /// Non-button elements of the selected menu, filled by SelectedMenuChanged. It is the
        /// working set while ParameterViewState is MenuStructure.
        /// </summary>
        [field: NonSerialized]
        private readonly ObservableCollection<ElementBase_t> _menuElements = new ObservableCollection<ElementBase_t>();
        /// <summary>
        /// Button elements of the selected menu, kept apart from MenuElements so that select-all
        /// and GetSelectedElements never see them.
        /// </summary>
        [field: NonSerialized]
        private readonly ObservableCollection<ElementBase_t> _commands = new ObservableCollection<ElementBase_t>();
        /// <summary>
        /// Flat list of one element per variable of the description, built by ListAllParameter. It
        /// is the working set in every view state except MenuStructure.
        /// </summary>
        [field: NonSerialized]
        private readonly ObservableCollection<ElementBase_t> _allParameterMenu = new ObservableCollection<ElementBase_t>();
        /// <summary>
        /// Starts with a port object instead of null, so Iodd and DeviceOperates have a port to
        /// read before a real one is assigned.
        /// </summary>
        private PortBase_t _port = new PortBase_t(1, null);
        private MenuViewModel_t _selectedMenu;
        /// <summary>
        /// Service is the role shown until another is chosen. Its menus are among the three built
        /// per description.
        /// </summary>
        private UserRole _userRole = UserRole.Service;
        /// <summary>
        /// Raw request values. The CustomIsduIndex and CustomIsduSubindex properties expose them as
        /// hex text, and GetIndex and GetSubindex return them unchanged.
        /// </summary>
        private ushort _customIsduIndex = 0;
        private byte _customIsduSubindex = 0;
        /// <summary>
        /// Text as typed by the user. Its meaning depends on _customIsduInputFormat, and GetData
        /// converts it to bytes.
        /// </summary>
        private string _customIsduData = string.Empty;
        private bool _isAllSelected = false;
        private bool _isAllParameterSelected = false;
        private bool _parametrizationEnabled = true;
        private bool _isOnlineParametrization = false;
        /// <summary>
        /// Only the custom ISDU request view is usable until a device description is loaded.
        /// Port_IoddChanged then switches to MenuStructure.
        /// </summary>
        private ParameterViewStates _parameterViewState = ParameterViewStates.CustomIsduRequest;
        private CustomIsduInputFormats _customIsduInputFormat = CustomIsduInputFormats.ByteArray;

        private bool _parametrizationStatusVisible = false;

        #region Properties

        /// <summary>
        /// This and the next flag raise PropertyChanged only when the value really changes.
        /// </summary>
        public bool ParametrizationStatusVisible
        {
            get { return _parametrizationStatusVisible; }
            set
            {
                if (_parametrizationStatusVisible != value)
                {
                    _parametrizationStatusVisible = value;
                    this.OnPropertyChanged("ParametrizationStatusVisible");
                }
            }
        }

        public bool IsOnlineParametrization
        {
            get { return _isOnlineParametrization; }
            set
            {
                if (_isOnlineParametrization != value)
                {
                    _isOnlineParametrization = value;
                    this.OnPropertyChanged("IsOnlineParametrization");
                }
            }
        }

        /// <summary>
        /// The port connected to the Io-Link device.
        /// </summary>
        public SolvoTra.IO_Link_Control_Tool.Classes.PortBase_t Port
        {
            get => _port;
            // Order matters here. The old port is unsubscribed first, so its events stop reaching
            // this model. Port_IoddChanged is then called directly, so the view reflects the new
            // port's description at once instead of waiting for an event. Only then is the new
            // port subscribed.
            set
            {
                if (_port != null) _port.IoddChanged -= Port_IoddChanged;
                _port = value;
                Port_IoddChanged();
                if (_port != null) _port.IoddChanged += Port_IoddChanged;

                this.OnPropertyChanged("Port");
                this.OnPropertyChanged("ParametrizationEnabled");
            }
        }

        /// <summary>
        /// Runs on every IoddChanged event and on every Port assignment. With a description present
        /// it rebuilds all menus and the flat list and shows the menu view. Without one it falls
        /// back to the custom ISDU view. The view-state setter refreshes element values only when
        /// the state actually changes.
        /// </summary>
        private void Port_IoddChanged()
        {
            if (_port.IoddModel != null)
            {
                InitializeMenuStructure();
                ParameterViewState = ParameterViewStates.MenuStructure;
            }
            else
            {
                ParameterViewState = ParameterViewStates.CustomIsduRequest;
            }
        }

        /// <summary>
        /// Changing the format clears the entered data, so that text typed for one format is never
        /// read under the other. The field is written directly, which skips the length and parse
        /// checks in the CustomIsduData setter, and both properties are then announced.
        /// </summary>
        public CustomIsduInputFormats CustomIsduInputFormat
        {
            get { return _customIsduInputFormat; }
            set
            {
                if (value != this.CustomIsduInputFormat)
                {
                    _customIsduInputFormat = value;
                    _customIsduData = string.Empty;
                    this.OnPropertyChanged("CustomIsduInputFormat");
                    this.OnPropertyChanged("CustomIsduData");
                }
            }
        }

        /// <summary>
        /// Setting the flag checks or unchecks each parameter and complex element in MenuElements.
        /// The field is stored first so the getter already reports the new value during the loop.
        /// Setting the current value again does nothing.
        /// </summary>
        public bool IsAllSelected
        {
            get { return _isAllSelected; }
            set
            {
                if (this.IsAllSelected != value)
                {
                    _isAllSelected = value;
                    if (this.IsAllSelected) SelectAllMenuElement();
                    else DeselectAllMenuElement();
                    this.OnPropertyChanged("IsAllSelected");
                }
            }
        }

        /// <summary>
        /// Same as IsAllSelected, but it acts on AllParameters.
        /// </summary>
        public bool IsAllParameterSelected
        {
            get { return _isAllParameterSelected; }
            set
            {
                if (this.IsAllParameterSelected != value)
                {
                    _isAllParameterSelected = value;
                    if (this.IsAllParameterSelected) SelectAllElement();
                    else DeselectAllElement();
                    this.OnPropertyChanged("IsAllParameterSelected");
                }
            }
        }

        /// <summary>
        /// Null until the port has a device description. SelectedUserRole uses this to decide
        /// whether menus can be swapped.
        /// </summary>
        public IOLinkDeviceDescriptionBase_t Iodd => Port.IoddModel;

        /// <summary>
        /// Numeric index and subindex for building the request, without the hex formatting of the
        /// string properties.
        /// </summary>
        public ushort GetIndex() => _customIsduIndex;
        public byte GetSubindex() => _customIsduSubindex;
        

        /// <summary>
        /// Produces the request payload. In ByteArray format the text is parsed by
        /// Utility.StringToByteArray. In String format it is UTF-8 encoded, so "AB" gives { 0x41,
        /// 0x42 }, and null or empty text gives an empty array.
        /// </summary>
        public byte[] GetData()
        {
            if (CustomIsduInputFormat == CustomIsduInputFormats.ByteArray)
            {
                return Utility.StringToByteArray(CustomIsduData);
            }
            else
            {
                if (string.IsNullOrEmpty(CustomIsduData)) return new byte[0];
                else return Encoding.UTF8.GetBytes(CustomIsduData);
            }
        }

        public string CustomIsduData
        {
            get { return _customIsduData; }
            // Rejects input by throwing, so an invalid value never reaches the field. Because the
            // exception comes before OnPropertyChanged, a rejected value also raises no
            // notification. In ByteArray format, any parse failure is replaced by an exception
            // carrying a localized message, and the original exception is dropped.
            set
            {
                if (CustomIsduInputFormat == CustomIsduInputFormats.ByteArray)
                {
                    byte[] byteData;
                    try
                    {
                        byteData = Utility.StringToByteArrayUnsafe(value);
                    }
                    catch
                    {
                        throw new Exception(TextResources.MenuStructureViewModel_t_CustomIsduData_CanTConvertTheGivenStringAByteArrayPleaseFollowTheFormat);
                    }
                    // The limit counts converted bytes: exactly 232 bytes is accepted, and 233
                    // throws.
                    if (byteData.Length <= 232)
                    {
                        _customIsduData = value;
                    }
                    else
                    {
                        throw new Exception(TextResources.MenuStructureViewModel_t_CustomIsduData_TheDataArraySLengthMustBeLessOrEqualThan232Byte);
                    }
                }
                else
                {
                    // In String format, null is ignored and the previous text is kept, yet the
                    // notification below is still raised. The length counts UTF-8 bytes, not
                    // characters. For example, 116 copies of a two-byte character such as "é" make
                    // exactly 232 bytes and are accepted, while 117 copies are rejected.
                    if (value != null)
                    {
                        byte[] byteData = Encoding.UTF8.GetBytes(value);
                        if (byteData.Length <= 232)
                        {
                            _customIsduData = value;
                        }
                        else
                        {
                            throw new Exception(TextResources.GivenStringSLengthExceedsMaximumTransferrableData232Octet);
                        }
                    }
                }
                this.OnPropertyChanged("CustomIsduData");
            }
        }

        /// <summary>
        /// The getter gives uppercase hex without padding, so 10 reads as "0xA". The setter parses
        /// text starting with "0x" as hex and anything else as decimal, so "0x1F" and "31" both
        /// store 31. The prefix check is case-sensitive, so "0X1F" goes to the decimal parse and
        /// throws FormatException. A value above 255 throws OverflowException, and null throws
        /// NullReferenceException. On any throw the stored value stays unchanged.
        /// </summary>
        public string CustomIsduSubindex
        {
            get { return $"0x{_customIsduSubindex.ToString("X")}"; }
            set
            {
                if (value.StartsWith("0x"))
                {
                    _customIsduSubindex = Convert.ToByte(value.Replace("0x", string.Empty), 16);
                }
                else
                {
                    _customIsduSubindex = Convert.ToByte(value);
                }
                this.OnPropertyChanged("CustomIsduSubindex");
            }
        }

        /// <summary>
        /// Same parsing rules as CustomIsduSubindex, but the range is 0 to 65535. For example,
        /// "0xFFFF" is accepted and "0x10000" throws OverflowException.
        /// </summary>
        public string CustomIsduIndex
        {
            get { return $"0x{_customIsduIndex.ToString("X")}"; }
            set
            {
                if (value.StartsWith("0x"))
                {
                    _customIsduIndex = Convert.ToUInt16(value.Replace("0x", string.Empty), 16);
                }
                else
                {
                    _customIsduIndex = Convert.ToUInt16(value);
                }
                this.OnPropertyChanged("CustomIsduIndex");
            }
        }

        /// <summary>
        /// True only when the port reports operating and parametrization is enabled. Binding
        /// updates come only from the ParametrizationEnabled setter. A change of Port.IsOperating
        /// raises no notification in this class.
        /// </summary>
        public bool DeviceOperates
        {
            get { return Port.IsOperating && ParametrizationEnabled; }
        }

        /// <summary>
        /// Indicates whether there is a connection available for reading and writing parameters or not.
        /// </summary>
        public bool ParametrizationEnabled
        {
            get { return _parametrizationEnabled; }
            // This setter has no equality check, so it always notifies. It also announces
            // DeviceOperates, whose value depends on this flag.
            set
            {
                _parametrizationEnabled = value;
                this.OnPropertyChanged("DeviceOperates");
                this.OnPropertyChanged("ParametrizationEnabled");
            }
        }

        public ParameterViewStates ParameterViewState
        {
            get { return _parameterViewState; }
            // A real state change refreshes the values of the collection that the new state works
            // on, through UpdateCurrentElements.
            set
            {
                if (_parameterViewState != value)
                {
                    _parameterViewState = value;
                    this.OnPropertyChanged(nameof(ParameterViewState));
                    UpdateCurrentElements();
                }
            }
        }

        /// <summary>
        /// This getter and the ones below expose the readonly collection instances themselves.
        /// Callers that change them change the model's state.
        /// </summary>
        public ObservableCollection<ElementBase_t> Commands
        {
            get { return _commands; }
        }

        public ObservableCollection<ElementBase_t> MenuElements
        {
            get { return _menuElements; }
        }

        public ObservableCollection<ElementBase_t> AllParameters
        {
            get { return _allParameterMenu; }
        }

        public Dictionary<UserRole, List<MenuViewModel_t>> OriginalCollections
        {
            get { return _originalCollections; }
        }

        public ObservableCollection<MenuViewModel_t> SelectedMenuCollection
        {
            get { return _selectedMenuCollection; }
        }

        public UserRole SelectedUserRole
        {
            get { return _userRole; }
            // A role change swaps in that role's prebuilt menus through UpdateMenus, which also
            // clears the selected menu and its elements. Without a description, only the role is
            // stored, and the menus follow on the next rebuild.
            set
            {
                if (SelectedUserRole != value)
                {
                    _userRole = value;
                    this.OnPropertyChanged("SelectedUserRole");
                    if (Iodd != null)
                    {
                        UpdateMenus();
                    }
                }
            }
        }

        public MenuViewModel_t SelectedMenu
        {
            get { return _selectedMenu; }
            // No equality check, so assigning the same menu still notifies. SelectedMenuName is
            // announced too because it is derived from this value.
            set
            {
                _selectedMenu = value;
                this.OnPropertyChanged("SelectedMenu");
                this.OnPropertyChanged("SelectedMenuName");
            }
        }

        /// <summary>
        /// Upper-cased name of the selected menu, or "-" when no menu is selected.
        /// </summary>
        public string SelectedMenuName
        {
            get
            {
                if (SelectedMenu != null)
                {
                    return SelectedMenu.Name.ToUpper();
                }
                else
                {
                    return "-";
                }
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Asks each element of the current working set to reload its value. Only MenuStructure
        /// uses MenuElements; CustomIsduRequest, like AllParameter, uses AllParameters. Elements of
        /// the other collection are not touched.
        /// </summary>
        public void UpdateCurrentElements()
        {
            ObservableCollection<ElementBase_t> elements;
            if (ParameterViewState == ParameterViewStates.MenuStructure)
            {
                elements = MenuElements;
            }
            else
            {
                elements = AllParameters;
            }
            foreach (ElementBase_t element in elements)
            {
                element.UpdateValue();
            }
        }

        /// <summary>
        /// Refreshes only the top-level menus shown for the current role. The lists held for other
        /// roles in OriginalCollections are not refreshed.
        /// </summary>
        public void RefreshMenus()
        {
            // Update all variables
            if (SelectedMenuCollection != null)
            {
                foreach (MenuViewModel_t menu in SelectedMenuCollection)
                {
                    menu.Refresh();
                }
            }
        }

        /// <summary>
        /// Empties everything the view shows but keeps OriginalCollections. The ISDU inputs and
        /// flags go through their setters, so bindings are notified, and "0" is parsed as decimal
        /// 0. The select-all setters only run their loops on the collections just emptied.
        /// _selectedMenu is cleared through the field, so no SelectedMenu notification is raised
        /// here, and ParameterViewState is left as it is.
        /// </summary>
        public override void Reset()
        {
            _selectedMenuCollection.Clear();
            _menuElements.Clear();
            _commands.Clear();
            _allParameterMenu.Clear();
            _selectedMenu = null;
            CustomIsduData = string.Empty;
            CustomIsduIndex = "0";
            CustomIsduSubindex = "0";
            IsAllParameterSelected = false;
            IsAllSelected = false;
            ParametrizationEnabled = false;
            this.OnPropertyChanged("Commands");
        }

        /// <summary>
        /// Replaces the shown elements with those built from the menu's children, sorting buttons
        /// into Commands and everything else into MenuElements. Children that produce no element
        /// are skipped. selectedMenu must not be null, because its Childs() is called. The return
        /// value is true only when at least one non-button element exists, so a menu holding only
        /// buttons returns false.
        /// </summary>
        public bool SelectedMenuChanged(MenuViewModel_t selectedMenu)
        {
            SelectedMenu = selectedMenu;
            _menuElements.Clear();
            _commands.Clear();
            List<AbstractModelBase_t> childs = selectedMenu.Childs();
            foreach (AbstractModelBase_t model in childs)
            {
                ElementBase_t menuItem = CreateElementViewModel(model);
                if (menuItem != null)
                {
                    if (menuItem is ButtonElement_t)
                    {
                        Commands.Add(menuItem);
                    }
                    else
                    {
                        MenuElements.Add(menuItem);
                    }
                }
            }
            this.OnPropertyChanged("Commands");
            return MenuElements.Count > 0;
        }

        /// <summary>
        /// Re-copies the current role's menus into SelectedMenuCollection. This is used after a
        /// role change and after each rebuild.
        /// </summary>
        public void UpdateMenus()
        {
            SetStructuredMenu();
        }

        /// <summary>
        /// The pattern "as ... is" matches the same objects as a plain "is" test.
        /// ParameterElement_t is tried first, and ComplexElement_t only when that fails. This loop
        /// visits only top-level entries of AllParameters; buttons and other element kinds are left
        /// alone.
        /// </summary>
        public void SelectAllElement()
        {
            foreach (ElementBase_t element in AllParameters)
            {
                if (element as ParameterElement_t is ParameterElement_t param)
                    param.IsSelected = true;
                else if (element as ComplexElement_t is ComplexElement_t par)
                    par.IsSelected = true;
            }
        }

        /// <summary>
        /// Counterpart of SelectAllElement, unchecking the same top-level entries of AllParameters.
        /// </summary>
        public void DeselectAllElement()
        {
            foreach (ElementBase_t element in AllParameters)
            {
                if (element as ParameterElement_t is ParameterElement_t param)
                    param.IsSelected = false;
                else if (element as ComplexElement_t is ComplexElement_t par)
                    par.IsSelected = false;
            }
        }

        /// <summary>
        /// Same as SelectAllElement, but over MenuElements, which is what the IsAllSelected setter
        /// drives.
        /// </summary>
        public void SelectAllMenuElement()
        {
            foreach (ElementBase_t element in MenuElements)
            {
                if (element as ParameterElement_t is ParameterElement_t param)
                    param.IsSelected = true;
                else if (element as ComplexElement_t is ComplexElement_t par)
                    par.IsSelected = true;
            }
        }

        /// <summary>
        /// Counterpart of SelectAllMenuElement, unchecking the top-level entries of MenuElements.
        /// </summary>
        public void DeselectAllMenuElement()
        {
            foreach (ElementBase_t element in MenuElements)
            {
                if (element as ParameterElement_t is ParameterElement_t param)
                    param.IsSelected = false;
                else if (element as ComplexElement_t is ComplexElement_t par)
                    par.IsSelected = false;
            }
        }

        /// <summary>
        /// Collects checked parameter and complex elements, optionally filtered by access. For
        /// example, a checked element that is readable but not writable is returned for None and
        /// ReadableOnly but omitted for WritableOnly. Unchecked entries and other element kinds are
        /// never returned.
        /// </summary>
        public List<ElementBase_t> GetSelectedElements(ParameterRestrictions parameterRestriction = ParameterRestrictions.None)
        {
            List<ElementBase_t> selectedElements = new List<ElementBase_t>();
            // Only the collection of the current view is searched, for the elements whose box is
            // checked.
            ObservableCollection<ElementBase_t> elements = (ParameterViewState == ParameterViewStates.MenuStructure) ? MenuElements : AllParameters;
            foreach (var element in elements)
            {
                if (element is ParameterElement_t parameterElement && parameterElement.IsSelected)
                {
                    if (parameterRestriction == ParameterRestrictions.None) selectedElements.Add(element);
                    else if (parameterRestriction == ParameterRestrictions.ReadableOnly && element.IsReadable) selectedElements.Add(element);
                    else if (parameterRestriction == ParameterRestrictions.WritableOnly && element.IsWriteable) selectedElements.Add(element);
                }
                else if (element is ComplexElement_t cplxElement && cplxElement.IsSelected)
                {
                    if (parameterRestriction == ParameterRestrictions.None) selectedElements.Add(cplxElement);
                    else if (parameterRestriction == ParameterRestrictions.ReadableOnly && cplxElement.IsReadable) selectedElements.Add(cplxElement);
                    else if (parameterRestriction == ParameterRestrictions.WritableOnly && cplxElement.IsWriteable) selectedElements.Add(cplxElement);
                }
            }
            return selectedElements;
        }

        /// <summary>
        /// Filter used by GetSelectedElements. None keeps every checked element regardless of
        /// access.
        /// </summary>
        [Serializable]
        public enum ParameterRestrictions
        {
            None,
            ReadableOnly,
            WritableOnly
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Clears the shown elements and resets the select-all flags before rebuilding, so nothing
        /// from a previous description stays visible. Parametrization is switched on because a
        /// description is now present. The rebuild itself happens in InitializeMenuStructures.
        /// </summary>
        private void InitializeMenuStructure()
        {
            _menuElements.Clear();
            _commands.Clear();
            _selectedMenu = null;
            ParametrizationEnabled = true;

            IsAllParameterSelected = false;
            IsAllSelected = false;

            InitializeMenuStructures();
            UpdateMenus();
            this.OnPropertyChanged("Commands");
        }

        /// <summary>
        /// Builds the view element for one model node, recursing into expandable variables. Returns
        /// null for models it does not recognise; SelectedMenuChanged and ListAllParameter skip
        /// those.
        /// </summary>
        private ElementBase_t CreateElementViewModel(AbstractModelBase_t modelObject, bool subindexAccessDenied = false, ComplexElement_t root = null)
        {
            ElementBase_t viewModel = null;
            if (modelObject as ButtonModel_t is ButtonModel_t buttonModel)
            {
                viewModel = new ButtonElement_t()
                {
                    ButtonModel = buttonModel
                };
            }
            else if (modelObject as ArrayItemModel_t is ArrayItemModel_t arrayItemModel)
            {
                // Array item index 0x0025 gets its own element type with Root and ParameterBase
                // set. It gets no SubindexAccessDenied flag, unlike the other branches.
                if (arrayItemModel.Index == 0x0025)
                {
                    viewModel = new DetailedDeviceStatusElement_t() { Root = root, ParameterBase = arrayItemModel };
                }
                else
                {
                    // An item is treated as read-only only when it is readable and not writable. A
                    // write-only or read-write item goes to CreateParameterViewModel, which picks
                    // an editor. The read-only element gets its model directly, without
                    // Initialize.
                    bool readOnly = arrayItemModel.CanRead() && !arrayItemModel.CanWrite();
                    if (readOnly)
                    {
                        viewModel = new ReadOnlyParameterElement_t
                        {
                            ParameterBase = arrayItemModel,
                            Root = root
                        };
                    }
                    else
                    {
                        viewModel = CreateParameterViewModel(arrayItemModel, root);
                    }
                    ((ParameterElement_t)viewModel).SubindexAccessDenied = subindexAccessDenied;
                }
            }
            else if (modelObject as RecordItemModel_t is RecordItemModel_t recordItemModel)
            {
                // Index 0 with subindex 6 or 7 gets a process data element. The same mapping is
                // repeated in CreateParameterViewModel.
                if (recordItemModel.Index == 0x0000 && recordItemModel.Subindex == 0x0006)
                {
                    viewModel = new ProcessDataInElement_t() { Root = root, ParameterBase = recordItemModel };
                }
                else if (recordItemModel.Index == 0x0000 && recordItemModel.Subindex == 0x0007)
                {
                    viewModel = new ProcessDataElement_t() { Root = root, ParameterBase = recordItemModel };
                }
                else
                {
                    bool readOnly = recordItemModel.CanRead() && !recordItemModel.CanWrite();
                    if (readOnly)
                    {
                        viewModel = new ReadOnlyParameterElement_t
                        {
                            ParameterBase = recordItemModel,
                            Root = root
                        };

                        // Read-only record items of index 0 get a formatter by subindex: 2 or 3
                        // get the cycle time formatter, and 5 the revision formatter. Any other
                        // subindex except 0x10 gets the direct parameter page formatter; for
                        // example, subindex 4 gets that one. Subindex 0x10 keeps the element's
                        // default formatting.
                        if (viewModel.GetIndex() == 0x0000 && (viewModel.GetSubindex() == 0x0002 || viewModel.GetSubindex() == 0x0003))
                        {
                            // Use the custom converter for the minimum and configured cycle time.
                            ((ParameterElement_t)viewModel).ValueFormatter = new CycleTimeFormatter_t();
                        }
                        else if (viewModel.GetIndex() == 0x0000 && viewModel.GetSubindex() == 0x0005)
                        {
                            ((ParameterElement_t)viewModel).ValueFormatter = new RevisionIdFormatter_t();
                        }
                        else if (viewModel.GetIndex() == 0x0000 && viewModel.GetSubindex() != 0x0010)
                        {
                            ((ParameterElement_t)viewModel).ValueFormatter = new DirectParameterPageRecordItemValueFormatter_t();
                        }
                    }
                    else
                    {
                        viewModel = CreateParameterViewModel(recordItemModel, root);
                    }
                    ((ParameterElement_t)viewModel).SubindexAccessDenied = subindexAccessDenied;
                }
            }
            else if (modelObject as VariableModel_t is VariableModel_t variableModel)
            {
                // A variable with DynamicType set produces no element. The caller skips it.
                if (!variableModel.DynamicType)
                {
                    //If the item can contain childs, we create a complex ParameterViewModel to allow the user to expand the menu
                    if (variableModel.CanExpand())
                    {
                        // An expandable variable becomes a ComplexElement_t that acts as Root for
                        // its children. Each child is marked SubindexAccessDenied when its own
                        // access rights are None. Every child must be an AbstractParameterBase_t,
                        // otherwise the cast throws InvalidCastException. Children that produce no
                        // element are skipped.
                        viewModel = new ComplexElement_t
                        {
                            ParameterBase = variableModel
                        };
                        //We then create child view models for all the children and add the to the complex view model until the no more childs are there
                        foreach (AbstractModelBase_t item in variableModel.Childs())
                        {
                            ElementBase_t child = CreateElementViewModel(item, ((AbstractParameterBase_t)item).GetAccessRights() == Access.None, (ComplexElement_t)viewModel);
                            if (child != null)
                            {
                                viewModel.Childs.Add(child);
                            }
                        }
                    }
                    else
                    {
                        // A plain variable is read-only here only when its access rights are
                        // exactly ReadOnly, unlike items, which are tested with CanRead and
                        // CanWrite.
                        if (variableModel.GetAccessRights() == Access.ReadOnly)
                        {
                            viewModel = new ReadOnlyParameterElement_t
                            {
                                ParameterBase = variableModel,
                                Root = root
                            };
                        }
                        else
                        {
                            viewModel = CreateParameterViewModel(variableModel, root);
                        }
                    }
                }
                // Index 0x0030 gets the offset time formatter, for a variable of either kind, but
                // only when its element is a ParameterElement_t.
                if (viewModel != null && viewModel.GetIndex() == 0x0030)
                {
                    if (viewModel is ParameterElement_t param) param.ValueFormatter = new OffsetTimeFormatter_t();
                }
            }
            return viewModel;
        }

        /// <summary>
        /// Chooses the editor from the formatted single values and ranges: both present gives a
        /// ranges editor, only single values a fixed choice list, only ranges a free editor. With
        /// neither, Boolean gets a false/true choice and integers get a full-type range. Process
        /// data models take the variable's way. Returns null for a parameter that is none of these
        /// model types, and for a subclass of VariableModel_t, because that check compares the
        /// exact type. Static so the process data view builds its output elements through it.
        /// </summary>
        internal static ParameterElement_t CreateParameterViewModel(AbstractParameterBase_t parameterBase, ComplexElement_t root = null)
        {
            ParameterElement_t viewModel = null;

            // Record items repeat the process data special cases for index 0. After that, this
            // branch and the two below share one choice: single values plus ranges give a ranges
            // editor, only single values a fixed list, and only ranges a free editor.
            if (parameterBase as RecordItemModel_t is RecordItemModel_t recordItemModel)
            {
                if (recordItemModel.Index == 0x0000 && recordItemModel.Subindex == 0x0006)
                {
                    viewModel = new ProcessDataInElement_t() { Root = root, ParameterBase = recordItemModel };
                }
                else if (recordItemModel.Index == 0x0000 && recordItemModel.Subindex == 0x0007)
                {
                    viewModel = new ProcessDataElement_t() { Root = root, ParameterBase = recordItemModel};
                }
                else
                {
                    List<SingleValueModel_t> svm = parameterBase.GetFormattedSingleValues();
                    List<ValueRangeModel_t> vrm = parameterBase.GetFormattedValueRanges();
                    if (svm.Count > 0 && vrm.Count > 0)
                    {
                        viewModel = new RangesParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else if (svm.Count > 0 && vrm.Count == 0)
                    {
                        viewModel = new FixedParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else
                    {
                        Datatype_t datatype = parameterBase.GetDatatype();

                        if (vrm.Count > 0)
                        {
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as Boolean_t is Boolean_t bool_)
                        {
                            // The added entries are written into the datatype object itself, so
                            // they persist. A later call for a parameter with the same datatype
                            // then finds single values and takes the fixed-list path without
                            // adding them again. The list is read again after the additions so the
                            // editor sees them.
                            bool_.SingleValues.Add(new SingleValue_t("0", new TextRef_t("0")));
                            bool_.SingleValues.Add(new SingleValue_t("true", new TextRef_t("1")));
                            svm = parameterBase.GetFormattedSingleValues();
                            viewModel = new FixedParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as Integer_t is Integer_t int_)
                        {
                            // Adds one range covering the whole type, from MinValue to MaxValue.
                            // For example, a type with bounds -128 and 127 gets the range
                            // "-128".."127". Like the Boolean case, this changes the shared
                            // datatype, so later calls see the range.
                            int_.ValueRanges.Add(new ValueRange_t(int_.MinValue.ToString(), int_.MaxValue.ToString(), null));
                            vrm = parameterBase.GetFormattedValueRanges();
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as UInteger_t is UInteger_t uint_)
                        {
                            uint_.ValueRanges.Add(new ValueRange_t(uint_.MinValue.ToString(), uint_.MaxValue.ToString(), null));
                            vrm = parameterBase.GetFormattedValueRanges();
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);

                        }
                        else
                        {
                            // Any other datatype with neither single values nor ranges still gets
                            // a free editor, initialized with both lists empty.
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                    }
                    // Every branch above assigns viewModel, so it is not null here. The formatters
                    // follow the same subindex rules as the read-only record items in
                    // CreateElementViewModel.
                    if (viewModel.GetIndex() == 0x0000 && (viewModel.GetSubindex() == 0x0002 || viewModel.GetSubindex() == 0x0003))
                    {
                        // Use the custom converter for the minimum and configured cycle time.
                        viewModel.ValueFormatter = new CycleTimeFormatter_t();
                    }
                    else if (viewModel.GetIndex() == 0x0000 && viewModel.GetSubindex() == 0x0005)
                    {
                        viewModel.ValueFormatter = new RevisionIdFormatter_t();
                    }
                    else if (viewModel.GetIndex() == 0x0000 && viewModel.GetSubindex() != 0x0010)
                    {
                        viewModel.ValueFormatter = new DirectParameterPageRecordItemValueFormatter_t();
                    }
                }
            }
            else if (parameterBase as ArrayItemModel_t is ArrayItemModel_t arrayItemModel)
            {
                // Array index 0x0025 gets the detailed status element, initialized without any
                // single values or ranges.
                if(arrayItemModel.Index == 0x0025)
                {
                    viewModel = new DetailedDeviceStatusElement_t() { Root = root };
                    viewModel.Initialize(parameterBase, null, null);
                }
                else
                {
                    // Same editor choice as for record items. Array items get no index-0 formatter
                    // step afterwards.
                    List<SingleValueModel_t> svm = parameterBase.GetFormattedSingleValues();
                    List<ValueRangeModel_t> vrm = parameterBase.GetFormattedValueRanges();
                    if (svm.Count > 0 && vrm.Count > 0)
                    {
                        viewModel = new RangesParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else if (svm.Count > 0 && vrm.Count == 0)
                    {
                        viewModel = new FixedParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else
                    {
                        Datatype_t datatype = parameterBase.GetDatatype();
                        if (vrm.Count > 0)
                        {
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as Boolean_t is Boolean_t bool_)
                        {
                            bool_.SingleValues.Add(new SingleValue_t("false", new TextRef_t("0")));
                            bool_.SingleValues.Add(new SingleValue_t("true", new TextRef_t("1")));
                            svm = parameterBase.GetFormattedSingleValues();
                            viewModel = new FixedParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as Integer_t is Integer_t int_)
                        {
                            int_.ValueRanges.Add(new ValueRange_t(int_.MinValue.ToString(), int_.MaxValue.ToString(), null));
                            vrm = parameterBase.GetFormattedValueRanges();
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                        else if (datatype as UInteger_t is UInteger_t uint_)
                        {
                            uint_.ValueRanges.Add(new ValueRange_t(uint_.MinValue.ToString(), uint_.MaxValue.ToString(), null));
                            vrm = parameterBase.GetFormattedValueRanges();
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);

                        }
                        else
                        {
                            viewModel = new EditableParameterElement_t() {Root = root };
                            viewModel.Initialize(parameterBase, svm, vrm);
                        }
                    }
                }
            }
            else if (parameterBase.GetType() == typeof(VariableModel_t) || parameterBase is ProcessDataModel_t || parameterBase is ProcessRecordItemDataModel_t || parameterBase is ProcessArrayItemDataModel_t)
            {
                List<SingleValueModel_t> svm = parameterBase.GetFormattedSingleValues();
                List<ValueRangeModel_t> vrm = parameterBase.GetFormattedValueRanges();

                if (svm.Count > 0 && vrm.Count > 0)
                {
                    viewModel = new RangesParameterElement_t() {Root = root };
                    viewModel.Initialize(parameterBase, svm, vrm);
                }
                else if (svm.Count > 0 && vrm.Count == 0)
                {
                    viewModel = new FixedParameterElement_t() {Root = root };
                    viewModel.Initialize(parameterBase, svm, vrm);
                }
                else
                {
                    // Unlike the record item path, the Boolean entries below use "false" and
                    // "true" as the values.
                    Datatype_t datatype = parameterBase.GetDatatype();

                    if (vrm.Count > 0)
                    {
                        viewModel = new EditableParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else if (datatype as Boolean_t is Boolean_t bool_)
                    {
                        bool_.SingleValues.Add(new SingleValue_t("false", new TextRef_t("0")));
                        bool_.SingleValues.Add(new SingleValue_t("true", new TextRef_t("1")));
                        svm = parameterBase.GetFormattedSingleValues();
                        viewModel = new FixedParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else if (datatype as Integer_t is Integer_t int_)
                    {
                        int_.ValueRanges.Add(new ValueRange_t(int_.MinValue.ToString(), int_.MaxValue.ToString(), null));
                        vrm = parameterBase.GetFormattedValueRanges();
                        viewModel = new EditableParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                    else if (datatype as UInteger_t is UInteger_t uint_)
                    {
                        uint_.ValueRanges.Add(new ValueRange_t(uint_.MinValue.ToString(), uint_.MaxValue.ToString(), null));
                        vrm = parameterBase.GetFormattedValueRanges();
                        viewModel = new EditableParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);

                    }
                    else
                    {
                        viewModel = new EditableParameterElement_t() {Root = root };
                        viewModel.Initialize(parameterBase, svm, vrm);
                    }
                }
            }
            return viewModel;
        }

        private void InitializeMenuStructures()
        {
            // Dictionary.Add throws ArgumentException on an existing key, so the dictionary must
            // be cleared before a second description is loaded. Only these three roles get
            // entries. Selecting any other role makes SetStructuredMenu find no menus.
            _originalCollections.Clear();

            List<TopLevelMenuModel_t> menuAdmin = Iodd.BuildMenuRole(UserRole.Admin);
            List<TopLevelMenuModel_t> menuObserver = Iodd.BuildMenuRole(UserRole.Observer);
            List<TopLevelMenuModel_t> menuService = Iodd.BuildMenuRole(UserRole.Service);
            _originalCollections.Add(UserRole.Admin, ConstructMenuStructure(menuAdmin));
            _originalCollections.Add(UserRole.Observer, ConstructMenuStructure(menuObserver));
            _originalCollections.Add(UserRole.Service, ConstructMenuStructure(menuService));

            // The flat list is built from the description's variables independently of any menu,
            // so it can include variables that appear in no menu.
            var allvariables = Iodd.BuildVariableModels();
            ListAllParameter(allvariables);
            UpdateMenus();
        }

        /// <summary>
        /// Wraps each top-level menu and then builds its nested sub-menus recursively. The name
        /// comes from the menu's own Name when that is set, and otherwise from the model's
        /// GetName().
        /// </summary>
        private List<MenuViewModel_t> ConstructMenuStructure(List<TopLevelMenuModel_t> topLevelMenus)
        {
            List<MenuViewModel_t> menuViewModels = new List<MenuViewModel_t>();
            foreach (TopLevelMenuModel_t model in topLevelMenus)
            {
                MenuViewModel_t menu = new MenuViewModel_t
                {
                    MenuModel = model.MenuModel,
                    // The menu name, defined in the IODD, is either retrieved from the MenuCollectionModel_t or the VariableCollectionModel_t.
                    Name = model.MenuModel.Menu.Name != null ? model.MenuModel.Menu.Name.Value : model.GetName(),
                    Items = model.Childs()
                };
                menu.AddSubMenus(CreateMenuViewModels(model.MenuModel.Childs()));
                menuViewModels.Add(menu);
            }
            return menuViewModels;
        }

        /// <summary>
        /// Entries are copied one by one into the existing observable collection, so bindings keep
        /// the same instance. The selected menu and its elements are cleared because they belonged
        /// to the previous menus. If the role has no menus, an error box is shown and the
        /// collection stays empty, since it was cleared first.
        /// </summary>
        private void SetStructuredMenu()
        {
            SelectedMenuCollection.Clear();
            if (OriginalCollections.TryGetValue(SelectedUserRole, out List<MenuViewModel_t> selectedMenu))
            {
                foreach (MenuViewModel_t menuViewModel in selectedMenu)
                {
                    SelectedMenuCollection.Add(menuViewModel);
                }
                SelectedMenu = null;
                MenuElements.Clear();
                Commands.Clear();
                this.OnPropertyChanged("Commands");
            }
            else
            {
                MessageBox.Show(TextResources.Updatingthemenustructurefailed, "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only children whose type is exactly MenuModel_t become sub-menus, and the recursion goes
        /// as deep as the menus nest. Variables, buttons and subclasses of MenuModel_t stay in
        /// Items only.
        /// </summary>
        private List<MenuViewModel_t> CreateMenuViewModels(List<AbstractModelBase_t> menuModels)
        {
            List<MenuViewModel_t> menuViewModels = new List<MenuViewModel_t>();
            foreach (AbstractModelBase_t model in menuModels)
            {
                if (model.GetType() == typeof(MenuModel_t))
                {
                    MenuModel_t menuModel = (MenuModel_t)model;
                    MenuViewModel_t menu = new MenuViewModel_t
                    {
                        MenuModel = menuModel,
                        Name = menuModel.GetName(),
                        Items = menuModel.Childs()
                    };
                    menu.AddSubMenus(CreateMenuViewModels(menuModel.Childs()));
                    menuViewModels.Add(menu);
                }
            }
            return menuViewModels;
        }

        /// <summary>
        /// The list is cleared first, so each load replaces the previous device's elements instead
        /// of adding to them.
        /// </summary>
        private void ListAllParameter(List<AbstractModelBase_t> variableModels)
        {
            AllParameters.Clear();
            foreach (AbstractModelBase_t item in variableModels)
            {
                // An unrecognised or dynamic-type variable yields no element and is skipped.
                ElementBase_t element = CreateElementViewModel(item);
                if (element != null) AllParameters.Add(element);
            }
        }
        #endregion Private methods
        /// <summary>
        /// MenuStructure makes MenuElements the working set. AllParameter and CustomIsduRequest
        /// both make AllParameters the working set for UpdateCurrentElements and
        /// GetSelectedElements.
        /// </summary>
        [Serializable]
        public enum ParameterViewStates
        {
            MenuStructure,
            AllParameter,
            CustomIsduRequest
        }
        /// <summary>
        /// Decides how CustomIsduData is checked and how GetData converts it: ByteArray parses the
        /// text, and String encodes it as UTF-8.
        /// </summary>
        [Serializable]
        public enum CustomIsduInputFormats
        {
            ByteArray = 0,
            String = 1
        }
    }
}
