/*
 * Static service locator and XAML view-model wiring around one TinyIoC container, created in the
 * static constructor. Setting the attached AutoWireViewModel property on an Element derives a
 * view-model type name from the view's type, resolves that type from the container and assigns it
 * as the BindingContext. RegisterSingleton and Resolve expose the same container to other code.
 */
using System;
using System.Globalization;
using System.Reflection;
using TinyIoC;
using Xamarin.Forms;

namespace ObriMex.PageModels.ViewModels
{
    //Custom container for full control over the the container
    
    public static class ViewModelLocator
    {
        //Bindable property backed field for auto wiring of the view models. 
        public static readonly BindableProperty AutoWireViewModelProperty = BindableProperty.CreateAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), false, BindingMode.OneWay, propertyChanged: OnAutoWireViewModelChanged);

        /// <summary>
        /// These Get and Set accessors follow the attached-property naming that XAML uses to read
        /// and write AutoWireViewModel.
        /// </summary>
        public static bool GetAutoWireViewModel(BindableObject bindable)
        {
            return (bool)bindable.GetValue(ViewModelLocator.AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(BindableObject bindable, bool value)
        {
            bindable.SetValue(ViewModelLocator.AutoWireViewModelProperty, value);
        }

        public static TinyIoCContainer ZaldeniaIOCContainer;

        public static bool UseMockService { get; set; } // true - to use mock

        static ViewModelLocator()
        {
            ZaldeniaIOCContainer = new TinyIoCContainer();
        }

        /// <summary>
        /// This only records the choice in UseMockService; no container registrations change here.
        /// </summary>
        public static void UpdateDependencies(bool useMockServices)
        {
            // Change injected dependencies
            if (useMockServices)
            {
                UseMockService = true;
            }
            else
            {
                UseMockService = false;
            }
        }

        public static void RegisterSingleton<TInterface, T>() where TInterface : class where T : class, TInterface
        {
            // Each TInterface is bound to one shared instance of T.
            ZaldeniaIOCContainer.Register<TInterface, T>().AsSingleton();
        }

        public static T Resolve<T>() where T : class
        {
            return ZaldeniaIOCContainer.Resolve<T>();
        }

        private static void OnAutoWireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Runs on any change of the value, to true or false, because newValue is not read.
            // Targets that are not an Element are ignored.
            if (!(bindable is Element view))
            {
                return;
            }

            var viewType = view.GetType();
            // For example, view type "App.Views.LoginPage" becomes "App.ViewModels.LoginPageModel,
            // <view assembly>". The view model must therefore live in the view's assembly, under
            // the matching namespace, with the Model suffix.
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var viewAssemblyName = viewType.GetTypeInfo().Assembly.FullName;
            var viewModelName = string.Format(CultureInfo.InvariantCulture, ("{0}Model, {1}"), viewName, viewAssemblyName);

            var viewModelType = Type.GetType(viewModelName);
            // An unmatched name leaves BindingContext untouched instead of throwing.
            if (viewModelType == null)
            {
                return;
            }

            var viewModel = ViewModelLocator.ZaldeniaIOCContainer.Resolve(viewModelType);
            view.BindingContext = viewModel;
        }
    }
}
