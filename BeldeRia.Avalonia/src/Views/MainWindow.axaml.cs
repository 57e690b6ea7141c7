/*
 * Shows the page for the current section in ContentHost and keeps the sidebar in step with app
 * state. When the window opens, it gets the navigation and language services from the app's
 * service provider. It then subscribes to section, busy and language events and shows the current
 * section. Closing the window removes these handlers and shuts the desktop app down. Each
 * navigation builds a fresh view, attaches the view model resolved for that section, and localizes
 * the new content.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

using BeldeRia.Avalonia.Services;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Navigation;
using BeldeRia.Core.ViewModels;

using Microsoft.Extensions.DependencyInjection;

namespace BeldeRia.Avalonia.Views;

public partial class MainWindow : Window
{
	/// <summary>
	/// These are set only in OnOpened when the current application is App. Until then they are null
	/// despite their type, which is why OnClosed and the selection handler check them.
	/// </summary>
	private INavigationService _navigationService = null!;
	private ILanguageService _languageService = null!;

	public MainWindow()
	{
		InitializeComponent();
	}

	protected override void OnOpened(EventArgs e)
	{
		base.OnOpened(e);

		if (Application.Current is App app)
		{
			_navigationService = app.Services.GetRequiredService<INavigationService>();
			_languageService = app.Services.GetRequiredService<ILanguageService>();
			_navigationService.SectionChanged += OnSectionChanged;
			BeldeRia.Core.Services.AppBusyState.Current.BusyChanged += OnAppBusyChanged;
			_languageService.LanguageChanged += OnLanguageChanged;
			// Shows the section the service already holds, rather than waiting for a change event.
			NavigateToSection(_navigationService.CurrentSection);
		}

		// This runs even when the services were not resolved, so the lists start locked if a job
		// is already running.
		SetNavigationEnabled(!BeldeRia.Core.Services.AppBusyState.Current.IsBusy);

		UiLocalizationService.Localize(this);
	}

	protected override void OnClosed(EventArgs e)
	{
		if (_navigationService is not null)
		{
			_navigationService.SectionChanged -= OnSectionChanged;
		}
		if (_languageService is not null)
		{
			_languageService.LanguageChanged -= OnLanguageChanged;
		}
		// Removed unconditionally because the busy state is a shared static instance whose event
		// would otherwise keep this window referenced.
		BeldeRia.Core.Services.AppBusyState.Current.BusyChanged -= OnAppBusyChanged;
		// Closing the main window ends the whole app under the classic desktop lifetime.
		if (Application.Current?.ApplicationLifetime is global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
		{
			desktop.Shutdown();
		}
		base.OnClosed(e);
	}

	private void OnSectionChanged(AppSection section)
	{
		NavigateToSection(section);
	}

	private void NavigateToSection(AppSection section)
	{
		var content = CreateView(section);
		if (content is not null)
		{
			if (Application.Current is App app)
			{
				var vmType = GetViewModelType(section);
				if (vmType is not null)
				{
					content.DataContext = app.Services.GetRequiredService(vmType);
					if (content.DataContext is ViewModelBase vm)
					{
						// Lets the view model update its language-dependent state before the view
						// shows it.
						vm.RefreshLanguageState();
					}
				}
			}
			ContentHost.Content = content;
			UiLocalizationService.Localize(content);
			// Localizes once more at Loaded priority, after layout, so text in controls realized
			// only then is covered too.
			Dispatcher.UIThread.Post(() => UiLocalizationService.Localize(content), DispatcherPriority.Loaded);
		}
	}

	private void OnNavigationSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// Both lists share this handler, and changes made while busy or before the services are
		// resolved are dropped.
		if (_navigationService is not null && sender is ListBox listBox && !BeldeRia.Core.Services.AppBusyState.Current.IsBusy && listBox.SelectedItem is NavigationItemModel item)
		{
			// Reselecting the active section, for example through the SelectedItem binding, does
			// not navigate again.
			if (item.Section != _navigationService.CurrentSection)
			{
				_navigationService.Navigate(item.Section);
			}
		}
	}

	private void OnAppBusyChanged(bool isBusy)
	{
		// The update is posted to the UI thread because BusyChanged may be raised from another
		// thread.
		Dispatcher.UIThread.Post(() => SetNavigationEnabled(!isBusy));
	}

	private void SetNavigationEnabled(bool isEnabled)
	{
		if (PrimaryNavList is not null)
		{
			PrimaryNavList.IsEnabled = isEnabled;
			// The list is dimmed to 0.55 opacity while disabled and returns to 1 when enabled.
			PrimaryNavList.Opacity = isEnabled ? 1 : 0.55;
		}

		if (FooterNavList is not null)
		{
			FooterNavList.IsEnabled = isEnabled;
			FooterNavList.Opacity = isEnabled ? 1 : 0.55;
		}
	}

	private void OnLanguageChanged(AppLanguage e)
	{
		// Posted to the UI thread, then the window chrome and the current page are both localized
		// again.
		Dispatcher.UIThread.Post(() =>
		{
			UiLocalizationService.Localize(this);
			if (ContentHost.Content is Control current)
			{
				UiLocalizationService.Localize(current);
			}
		});
	}

	/// <summary>
	/// This must list the same sections as CreateView. A section missing here shows its view
	/// without a DataContext, and one missing from CreateView leaves the previous page in place.
	/// </summary>
	private Type? GetViewModelType(AppSection section) => section switch
	{
		AppSection.Home => typeof(HomeViewModel),
		AppSection.Merge => typeof(MergeViewModel),
		AppSection.Split => typeof(SplitViewModel),
		AppSection.Reorder => typeof(ReorderViewModel),
		AppSection.RemovePages => typeof(RemovePagesViewModel),
		AppSection.Rotate => typeof(RotateViewModel),
		AppSection.Optimize => typeof(OptimizeViewModel),
		AppSection.Convert => typeof(ConvertViewModel),
		AppSection.Images => typeof(ImagesViewModel),
		AppSection.ImageOcr => typeof(ImageOcrViewModel),
		AppSection.ExtractImages => typeof(ExtractImagesViewModel),
		AppSection.PageNumber => typeof(PageNumberViewModel),
		AppSection.Watermark => typeof(WatermarkViewModel),
		AppSection.Security => typeof(SecurityViewModel),
		AppSection.Metadata => typeof(MetadataViewModel),
		AppSection.Activation => typeof(ActivationViewModel),
		AppSection.Settings => typeof(SettingsViewModel),
		_ => null
	};

	private Control? CreateView(AppSection section)
	{
		return section switch
		{
			AppSection.Home => new HomeView(),
			AppSection.Merge => new MergeView(),
			AppSection.Split => new SplitView(),
			AppSection.Reorder => new ReorderView(),
			AppSection.RemovePages => new RemovePagesView(),
			AppSection.Rotate => new RotateView(),
			AppSection.Optimize => new OptimizeView(),
			AppSection.Convert => new ConvertView(),
			AppSection.Images => new ImagesView(),
			AppSection.ImageOcr => new ImageOcrView(),
			AppSection.ExtractImages => new ExtractImagesView(),
			AppSection.PageNumber => new PageNumberView(),
			AppSection.Watermark => new WatermarkView(),
			AppSection.Security => new SecurityView(),
			AppSection.Metadata => new MetadataView(),
			AppSection.Activation => new ActivationView(),
			AppSection.Settings => new SettingsView(),
			_ => null
		};
	}
}
