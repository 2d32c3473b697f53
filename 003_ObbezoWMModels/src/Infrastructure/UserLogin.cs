/*
 * Holds the signed-in user's details and session values as one SQLite row, and raises
 * PropertyChanged when most of them change so bound views can refresh. Each notifying property
 * reads and writes a private backing property, and its setter assigns and notifies only when the
 * new value differs from the stored one. ID, CalendarPickerStyle, IntegratedUserNameEncrypted,
 * UserID and IsLoginSuccess are plain auto-properties and raise nothing. PropertyChanged runs
 * synchronously inside the setter, on the caller's thread, before the setter returns.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obbezo.WM.Models.Infrastructure
{
    public class UserLogin : IObbezoWebCredential, INotifyPropertyChanged
    {
        /// <summary>
        /// The backing stores are private auto-properties rather than fields. Each is touched only
        /// by its matching public property, so assigning the public property is the only path that
        /// raises PropertyChanged.
        /// </summary>
        private string _username { get; set; }
        private string _userPassword { get; set; }

        private string _authToken { get; set; }
        private int _companyID { get; set; }
        private long _warehouseID { get; set; }
        private string _webAPIURL { get; set; }
        private string _WebAPIVersion { get; set; }
        private string _warehouseName { get; set; }
        private string _companyName { get; set; }
        private string _deviceID { get; set; }
        private string _appVersionNo { get; set; }
        private string _sessionOptions { get; set; }

        // Mappers to the database

        [AutoIncrement]
        [PrimaryKey]
        public int ID { get; set; }

        public string Username 
        {
            get { return _username; }
            set
            {
                // String != compares by value, ordinal and case-sensitive. Setting the same text
                // raises no event, but a change of case does; null to null raises nothing, and
                // null to an empty string counts as a change.
                if (_username != value)
                {
                    _username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }
        }

        public string UserPassword
        {
            get { return _userPassword; }
            set
            {
                if (_userPassword != value)
                {
                    _userPassword = value;
                    OnPropertyChanged(nameof(UserPassword));
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours this is a plain auto-property, so changing it raises no
        /// PropertyChanged and a view bound to it will not refresh on its own.
        /// </summary>
        public string CalendarPickerStyle { get; set; }

        public string AuthToken 
        {
            get => _authToken;
            set
            {
                if (_authToken != value)
                {
                    _authToken = value;
                    OnPropertyChanged(nameof(AuthToken));
                }
            }
        }

        /// <summary>
        /// Compared as int, so assigning the current number is ignored. For example, setting 0 on a
        /// new instance raises nothing, because the backing value already starts at 0.
        /// </summary>
        public int CompanyID
        {
            get => _companyID;
            set
            {
                if (_companyID != value)
                {
                    _companyID = value;
                    OnPropertyChanged(nameof(CompanyID));
                }
            }
        }

        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (_companyName != value)
                {
                    _companyName = value;
                    OnPropertyChanged(nameof(CompanyName));
                }
            }
        }

        /// <summary>
        /// Same rule for long: setting WarehouseID to 0 on a fresh instance raises no event, and
        /// any other number raises one.
        /// </summary>
        public long WarehouseID
        {
            get => _warehouseID;
            set
            {
                if (_warehouseID != value)
                {
                    _warehouseID = value;
                    OnPropertyChanged(nameof(WarehouseID));
                }
            }
        }

        public string WarehouseName
        {
            get => _warehouseName;
            set
            {
                if (_warehouseName != value)
                {
                    _warehouseName = value;
                    OnPropertyChanged(nameof(WarehouseName));
                }
            }
        }

        public string WebAPIURL
        {
            get => _webAPIURL;
            set
            {
                if (_webAPIURL != value)
                {
                    _webAPIURL = value;
                    OnPropertyChanged(nameof(WebAPIURL));
                }
            }
        }

        public string WebAPIVersion
        {
            get => _WebAPIVersion;
            set
            {
                if (_WebAPIVersion != value)
                {
                    _WebAPIVersion = value;
                    OnPropertyChanged(nameof(WebAPIVersion));
                }
            }
        }

        public string DeviceID
        {
            get => _deviceID;
            set
            {
                if (_deviceID != value)
                {
                    _deviceID = value;
                    OnPropertyChanged(nameof(DeviceID));
                }
            }
        }

        public string AppVersionNo
        {
            get => _appVersionNo;
            set
            {
                if (_appVersionNo != value)
                {
                    _appVersionNo = value;
                    OnPropertyChanged(nameof(AppVersionNo));
                }
            }
        }

        public string SessionOptions
        {
            get => _sessionOptions;
            set
            {
                if (_sessionOptions != value)
                {
                    _sessionOptions = value;
                    OnPropertyChanged(nameof(SessionOptions));
                }
            }
        }

        // WAB backend use only
        public string IntegratedUserNameEncrypted { get; set; }
        /// <summary>
        /// UserID and IsLoginSuccess, like IntegratedUserNameEncrypted above them, have no backing
        /// store or notification, so changing them raises no PropertyChanged.
        /// </summary>
        public long UserID { get; set; }
        public bool IsLoginSuccess { get; set; }

        /// <summary>
        /// Null until a handler subscribes; OnPropertyChanged checks for that before invoking.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter passes nameof(...) explicitly, so the CallerMemberName default is not relied
        /// on there. If called with no argument from inside a property, the compiler supplies that
        /// property's name. With no subscribers, the ?. call does nothing.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
