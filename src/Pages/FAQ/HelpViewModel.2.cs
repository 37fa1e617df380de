/*
 * Supplies the help page with its menu icons, display name and page URL, all taken from resources
 * by the constructor that receives an event aggregator. PageLoadCommand is the command for the
 * page-load step.
 */
using Prism.Events;
using Solviren.App.Desktop.Helpers;
using Solviren.App.Desktop.Resource;
using Solviren.App.Desktop.ViewModels;
using System.Windows.Input;

namespace Solviren.App.Desktop.Pages.FAQ
{
    public class HelpViewModel : ViewModelBase
    {
        private readonly IEventAggregator _eventAggregator;
        private string _url;

        /// <summary>
        /// This constructor leaves the aggregator, icons, name and Url unset.
        /// </summary>
        public HelpViewModel()
        {

        }

        public string Url
        {
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public HelpViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            ImageSource = "\\Image\\Help-Icon.png";
            ActiveImageSource = "\\Image\\active_help.png";
            Name = ResourceFile.Menu_Help;
            Url = ResourceFile.Url_HelpPageUrl;
        }

        private ICommand _pageLoadCommand;

        public ICommand PageLoadCommand
        {
            get
            {
                if (_pageLoadCommand == null)
                {
                    // Built on first access and then reused, so every binding gets the same
                    // command instance.
                    _pageLoadCommand = new AsyncRelayCommand(async () =>
                    {
                        PageLoadingAsync();
                    });
                }
                return _pageLoadCommand;
            }
        }

        private void PageLoadingAsync()
        {
         
        }
    }
}
