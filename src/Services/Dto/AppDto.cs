/*
 * Each setter goes through SetProperty, which raises PropertyChanged only when the value actually
 * changes. CoreService.ChangePage always sets CurrentPage but sets ActiveMenuItem only for a page
 * that is in MenuItems. A page outside the menu therefore leaves the previous item marked.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Solviren.App.Desktop.ViewModels;
using System.Collections.ObjectModel;

namespace Solviren.App.Desktop.Services.Dto;

/// <summary>
/// Shell state: the page shown, the menu and the header.
/// </summary>
public class AppDto : ObservableObject
{
    private ViewModelBase? _currentPage;
    private ViewModelBase? _activeMenuItem;
    private bool _isLoggedIn;
    private string? _userProfile;
    private string? _orgEmailTooltip;

    public ViewModelBase? CurrentPage { get => _currentPage; set => SetProperty(ref _currentPage, value); }

    /// <summary>
    /// The list is get-only and InitializeApp fills it once. A session change builds a new AppDto
    /// instead of refilling this list.
    /// </summary>
    public ObservableCollection<ViewModelBase> MenuItems { get; } = new();

    public ViewModelBase? ActiveMenuItem { get => _activeMenuItem; set => SetProperty(ref _activeMenuItem, value); }

    public bool IsLoggedIn { get => _isLoggedIn; set => SetProperty(ref _isLoggedIn, value); }

    public string? UserProfile { get => _userProfile; set => SetProperty(ref _userProfile, value); }

    public string? OrgEmailTooltip { get => _orgEmailTooltip; set => SetProperty(ref _orgEmailTooltip, value); }
}
