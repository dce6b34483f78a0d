/*
 * Common base that gives view models property-change notification and the shared LanguageService
 * instance.
 */
using Aspire.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public class BaseViewModel : ObservableObject
{
    public LanguageService LangService => LanguageService.Instance;

    public BaseViewModel()
    {
        
    }
}
