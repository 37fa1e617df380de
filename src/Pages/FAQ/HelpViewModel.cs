/*
 * View model for the help menu entry and page. The constructor taking an IEventAggregator fills
 * the icon paths, the menu name and Url from resources. The parameterless one sets nothing. Its
 * page-load command currently runs an empty step.
 */
using Prism.Events;
using System.Security.RightsManagement;
using System.Threading.Tasks;
using System.Windows.Input;

using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.ViewModels;
using Solviren.App.Desktop.Services;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.Pages.Login;
using Newtonsoft.Json;
using Solviren.App.Desktop.Helpers;

namespace Solviren.App.Desktop.Pages.FAQ
{
    public class HelpViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        #region Constructors
        /// <summary>
        /// Leaves the aggregator, icons, name and Url unset, unlike the constructor below.
        /// </summary>
        public HelpViewModel()
        {
        }
        private string _url;
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                SetProperty(ref _url, value);
            }
        }
        public HelpViewModel(
            IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;


            ImageSource = @"\Image\Help-Icon.png";
            ActiveImageSource = @"\Image\active_help.png";
            Name = ResourceFile.Menu_Help;
            Url = ResourceFile.Url_HelpPageUrl;
        }

        private ICommand? _pageLoadCommand;
        public ICommand? PageLoadCommand
        {
            get
            {
                // Built on first read and cached, so every read returns the same command instance.
                if (_pageLoadCommand == null)
                {
                    _pageLoadCommand = new AsyncRelayCommand(LoadPage);
                }
                return _pageLoadCommand;
            }
        }

        private void OnPageLoad()
        {
        }

        /// <summary>
        /// Contains no await, so the returned task completes as soon as OnPageLoad returns.
        /// </summary>
        private async Task LoadPage()
        {
            OnPageLoad();
        }
        #endregion
    }
}
