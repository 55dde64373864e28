/*
 * Stand-in for Prism (Prism.Core and Prism.Wpf), which the package registry here does not serve.
 * It holds only what the module and the example call: the module interface, a small container
 * with a static locator, BindableBase, ViewModelLocator.AutoWireViewModel and a region manager
 * whose RegionName fills a ContentControl with the view registered for that name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Ioc;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
        object Resolve(Type type);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    /// <summary>
    /// Hands out registered instances; builds any other class through its public constructor with
    /// the most parameters, resolving each parameter in turn.
    /// </summary>
    public class Container : IContainerProvider, IContainerRegistry
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void RegisterInstance<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out object instance))
                return instance;

            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (type.IsAbstract || constructor == null)
                throw new InvalidOperationException($"{type.FullName} is not registered and cannot be built.");

            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    /// <summary>
    /// The container the view model locator and the regions build with.
    /// </summary>
    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        public static void SetContainer(IContainerProvider container)
        {
            Container = container;
        }
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject element)
        {
            return (bool)element.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject element, bool value)
        {
            element.SetValue(AutoWireViewModelProperty, value);
        }

        /// <summary>
        /// X.Views.FooView gets X.ViewModels.FooViewModel from the same assembly, set at once so
        /// that the view can read its DataContext right after InitializeComponent.
        /// </summary>
        private static void OnAutoWireViewModelChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || !(element is FrameworkElement view))
                return;

            var viewType = view.GetType();
            var viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "Model", true);
            view.DataContext = ContainerLocator.Container.Resolve(viewModelType);
        }
    }
}

namespace Prism.Regions
{
    public interface IRegionManager
    {
        void RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly Dictionary<string, Type> views = new Dictionary<string, Type>();

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        public void RegisterViewWithRegion(string regionName, Type viewType)
        {
            views[regionName] = viewType;
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var manager = (RegionManager)ContainerLocator.Container.Resolve<IRegionManager>();
            if (element is ContentControl region && e.NewValue is string name && manager.views.TryGetValue(name, out Type viewType))
            {
                region.Content = ContainerLocator.Container.Resolve(viewType);
            }
        }
    }
}
