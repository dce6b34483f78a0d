// Stand-in for Microsoft.Maui's handler infrastructure (ElementHandler, ViewHandler<TVirtualView,TPlatformView>,
// PropertyMapper, CommandMapper, IMauiHandlersCollection, MauiContext): a view's registered handler is made when
// the view comes onto a window, its platform view created and connected, and every mapping run; a changed
// property runs its mapping again. The platform views themselves are the Android stand-in's (Platform/Android).
using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
	public interface IElementHandler
	{
		void SetMauiContext(IMauiContext mauiContext);
		void SetVirtualView(IElement view);
		void UpdateValue(string property);
		void Invoke(string command, object args = null);
		void DisconnectHandler();
		object PlatformView { get; }
		IElement VirtualView { get; }
		IMauiContext MauiContext { get; }
	}

	public interface IViewHandler : IElementHandler { }

	public interface IMauiContext
	{
		IServiceProvider Services { get; }
	}

	public partial class MauiContext : IMauiContext
	{
		public MauiContext(IServiceProvider services) => Services = services;
		public IServiceProvider Services { get; }
	}

	public interface IPropertyMapper
	{
		IEnumerable<string> GetKeys();
		void UpdateProperty(IElementHandler elementHandler, IElement virtualView, string property);
		void UpdateProperties(IElementHandler elementHandler, IElement virtualView);
	}

	public interface IPropertyMapper<out TVirtualView, out TViewHandler> : IPropertyMapper
		where TVirtualView : IElement where TViewHandler : IElementHandler
	{
		void Add(string key, Action<TViewHandler, TVirtualView> action);
	}

	public class PropertyMapper : IPropertyMapper
	{
		protected readonly Dictionary<string, Action<IElementHandler, IElement>> Mappings = new();
		readonly IPropertyMapper[] _chained;

		public PropertyMapper(params IPropertyMapper[] chained) => _chained = chained ?? [];

		internal Action<IElementHandler, IElement> Find(string key)
		{
			if (Mappings.TryGetValue(key, out var action)) return action;
			foreach (var chained in _chained)
				if (chained is PropertyMapper mapper && mapper.Find(key) is { } found) return found;
			return null;
		}

		public IEnumerable<string> GetKeys() => Mappings.Keys.Concat(_chained.SelectMany(c => c.GetKeys())).Distinct();

		public void UpdateProperty(IElementHandler elementHandler, IElement virtualView, string property) => Find(property)?.Invoke(elementHandler, virtualView);

		public void UpdateProperties(IElementHandler elementHandler, IElement virtualView)
		{
			foreach (var key in GetKeys().ToList()) UpdateProperty(elementHandler, virtualView, key);
		}
	}

	public class PropertyMapper<TVirtualView, TViewHandler> : PropertyMapper, IPropertyMapper<TVirtualView, TViewHandler>
		where TVirtualView : IElement where TViewHandler : IElementHandler
	{
		public PropertyMapper(params IPropertyMapper[] chained) : base(chained) { }

		public Action<TViewHandler, TVirtualView> this[string key]
		{
			set => Add(key, value);
		}

		public void Add(string key, Action<TViewHandler, TVirtualView> action)
			=> Mappings[key] = (handler, view) => { if (handler is TViewHandler h && view is TVirtualView v) action(h, v); };

		/// <summary>Runs action after what the key already maps to.</summary>
		public void AppendToMapping(string key, Action<TViewHandler, TVirtualView> action)
		{
			var before = Find(key);
			Mappings[key] = (handler, view) =>
			{
				before?.Invoke(handler, view);
				if (handler is TViewHandler h && view is TVirtualView v) action(h, v);
			};
		}
	}

	public static class PropertyMapperExtensions
	{
		public static void AppendToMapping<TVirtualView, TViewHandler>(this IPropertyMapper<TVirtualView, TViewHandler> propertyMapper,
			string key, Action<TViewHandler, TVirtualView> method) where TVirtualView : IElement where TViewHandler : IElementHandler
			=> ((PropertyMapper<TVirtualView, TViewHandler>)propertyMapper).AppendToMapping(key, method);
	}

	public interface ICommandMapper
	{
		void Invoke(IElementHandler viewHandler, IElement virtualView, string property, object args);
	}

	public class CommandMapper : ICommandMapper
	{
		protected readonly Dictionary<string, Action<IElementHandler, IElement, object>> Mappings = new();
		readonly ICommandMapper _chained;

		public CommandMapper(ICommandMapper chained = null) => _chained = chained;

		public void Invoke(IElementHandler viewHandler, IElement virtualView, string property, object args)
		{
			if (Mappings.TryGetValue(property, out var action)) action(viewHandler, virtualView, args);
			else _chained?.Invoke(viewHandler, virtualView, property, args);
		}
	}

	public class CommandMapper<TVirtualView, TViewHandler> : CommandMapper
		where TVirtualView : IElement where TViewHandler : IElementHandler
	{
		public CommandMapper(ICommandMapper chained = null) : base(chained) { }

		public Action<TViewHandler, TVirtualView, object> this[string key]
		{
			set => Mappings[key] = (handler, view, args) => value((TViewHandler)handler, (TVirtualView)view, args);
		}
	}

	/// <summary>The handlers the app registered for its view types.</summary>
	public interface IMauiHandlersCollection
	{
		IMauiHandlersCollection AddHandler(Type viewType, Type handlerType);
		IMauiHandlersCollection AddHandler<TType, TTypeRender>() where TType : IElement where TTypeRender : IElementHandler;
	}

	public sealed class MauiHandlersCollection : IMauiHandlersCollection
	{
		internal readonly Dictionary<Type, Type> Handlers = new();

		public IMauiHandlersCollection AddHandler(Type viewType, Type handlerType) { Handlers[viewType] = handlerType; return this; }

		public IMauiHandlersCollection AddHandler<TType, TTypeRender>() where TType : IElement where TTypeRender : IElementHandler
			=> AddHandler(typeof(TType), typeof(TTypeRender));
	}
}

namespace Microsoft.Maui.Handlers
{
	public abstract partial class ElementHandler : IElementHandler
	{
		protected ElementHandler(IPropertyMapper mapper, ICommandMapper commandMapper = null)
		{
			PropertyMapper = mapper;
			CommandMapper = commandMapper;
		}

		protected IPropertyMapper PropertyMapper { get; }
		protected ICommandMapper CommandMapper { get; }
		public IMauiContext MauiContext { get; private set; }
		public IElement VirtualView { get; private set; }
		public object PlatformView { get; protected set; }

		public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

		/// <summary>
		/// A null view is accepted here: a platform view is still made and the mappings run. MAUI
		/// throws ArgumentNullException instead.
		/// </summary>
		public virtual void SetVirtualView(IElement view)
		{
			bool first = PlatformView == null;
			if (VirtualView is INotifyPropertyChanged oldView) oldView.PropertyChanged -= VirtualViewPropertyChanged;
			VirtualView = view;
			if (first)
			{
				PlatformView = CreatePlatformElement();
				ConnectHandler(PlatformView);
			}
			if (view is Element element && element.Handler != this) element.Handler = this;
			if (view is INotifyPropertyChanged newView) newView.PropertyChanged += VirtualViewPropertyChanged;
			PropertyMapper?.UpdateProperties(this, view);
		}

		void VirtualViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != null) UpdateValue(e.PropertyName);
		}

		public void UpdateValue(string property) => PropertyMapper?.UpdateProperty(this, VirtualView, property);

		public void Invoke(string command, object args = null) => CommandMapper?.Invoke(this, VirtualView, command, args);

		/// <summary>
		/// VirtualView and the element's Handler are left as they were here, unlike MAUI, where
		/// disconnecting clears both.
		/// </summary>
		public void DisconnectHandler()
		{
			if (VirtualView is INotifyPropertyChanged view) view.PropertyChanged -= VirtualViewPropertyChanged;
			if (PlatformView != null) DisconnectHandler(PlatformView);
			PlatformView = null;
		}

		private protected abstract object CreatePlatformElement();
		private protected abstract void ConnectHandler(object platformView);
		private protected abstract void DisconnectHandler(object platformView);
	}

	public abstract partial class ViewHandler : ElementHandler, IViewHandler
	{
		/// <summary>
		/// This mapper starts empty here, so a mapper chained to it maps none of the common view
		/// properties, such as Background or Opacity, that MAUI's ViewMapper maps.
		/// </summary>
		public static IPropertyMapper<IView, IViewHandler> ViewMapper = new PropertyMapper<IView, IViewHandler>();
		public static CommandMapper<IView, IViewHandler> ViewCommandMapper = new();

		protected ViewHandler(IPropertyMapper mapper, ICommandMapper commandMapper = null) : base(mapper, commandMapper) { }
	}

	public abstract partial class ViewHandler<TVirtualView, TPlatformView> : ViewHandler
		where TVirtualView : class, IView where TPlatformView : class
	{
		protected ViewHandler(IPropertyMapper mapper, CommandMapper commandMapper = null) : base(mapper, commandMapper) { }

		public new TVirtualView VirtualView => (TVirtualView)base.VirtualView;
		public new TPlatformView PlatformView => (TPlatformView)base.PlatformView;

		protected abstract TPlatformView CreatePlatformView();
		protected virtual void ConnectHandler(TPlatformView platformView) { }
		protected virtual void DisconnectHandler(TPlatformView platformView) { }

		private protected override object CreatePlatformElement() => CreatePlatformView();
		private protected override void ConnectHandler(object platformView) => ConnectHandler((TPlatformView)platformView);
		private protected override void DisconnectHandler(object platformView) => DisconnectHandler((TPlatformView)platformView);
	}
}

namespace Microsoft.Maui.Controls
{
	/// <summary>Finds and makes the handler registered for a view's type (or its nearest base type).</summary>
	internal static class HandlerRegistry
	{
		internal static IElementHandler CreateHandler(Element element, IServiceProvider services)
		{
			if (services.GetService(typeof(MauiHandlersCollection)) is not MauiHandlersCollection handlers) return null;
			for (var type = element.GetType(); type != null; type = type.BaseType)
			{
				if (!handlers.Handlers.TryGetValue(type, out var handlerType)) continue;
				var handler = (IElementHandler)Activator.CreateInstance(handlerType);
				handler.SetMauiContext(Application.Current.Handler?.MauiContext ?? new MauiContext(services));
				handler.SetVirtualView(element);
				return handler;
			}
			return null;
		}
	}
}
