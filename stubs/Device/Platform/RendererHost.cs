// Stands in for the part of Xamarin.Forms.Platform.Android that creates renderers: the renderers
// exported with [assembly: ExportRenderer] are collected at Forms.Init, and each Forms element
// shown gets the renderer registered for its type (or its nearest base type) once, attached with
// SetElement so the renderer's OnElementChanged runs. Elements inside native screens without an
// exported renderer get a plain renderer that shows their text and takes taps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DeviceStandIn
{
    public static class RendererHost
    {
        private static readonly Dictionary<Type, Type> exported = new Dictionary<Type, Type>();

        /// <summary>The view group renderers sit in, as the Forms activity's content.</summary>
        public static Android.Views.ViewGroup Root { get; } = new Android.Views.ViewGroup(Android.App.Application.Context);

        /// <summary>The attached property a renderer is stored under; setting it raises "Renderer".</summary>
        private static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(RendererHost), null);

        internal static void RegisterExported()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                foreach (var a in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    exported[a.ElementType] = a.RendererType;
            }
        }

        /// <summary>
        /// The renderer of a shown element: created on first call when one is exported for its type,
        /// then kept. Null when no renderer is exported for the type.
        /// </summary>
        public static IVisualElementRenderer RendererFor(VisualElement element)
        {
            if (element.GetValue(RendererProperty) is IVisualElementRenderer existing)
                return existing;
            var type = ExportedFor(element.GetType());
            if (type == null)
                return null;
            var renderer = Attach(element, New(type, Android.App.Application.Context));
            Root.AddView(renderer.View, new Android.Views.ViewGroup.LayoutParams(-1, -1));
            return renderer;
        }

        internal static IVisualElementRenderer Create(VisualElement element, Context context)
        {
            var type = ExportedFor(element.GetType());
            var renderer = type == null ? new PlainRenderer(context) : New(type, context);
            return Attach(element, renderer);
        }

        /// <summary>A renderer made with its (Context) constructor, else with the obsolete parameterless one.</summary>
        private static IVisualElementRenderer New(Type type, Context context)
        {
            return (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null
                ? Activator.CreateInstance(type, context)
                : Activator.CreateInstance(type));
        }

        private static Type ExportedFor(Type elementType)
        {
            for (var t = elementType; t != null; t = t.BaseType)
                if (exported.TryGetValue(t, out var renderer))
                    return renderer;
            return null;
        }

        private static IVisualElementRenderer Attach(VisualElement element, IVisualElementRenderer renderer)
        {
            renderer.SetElement(element);
            element.SetValue(RendererProperty, renderer);
            return renderer;
        }

        /// <summary>Renders a Forms element in a native screen: a button shows its text and takes taps.</summary>
        private sealed class PlainRenderer : VisualElementRenderer<VisualElement>
        {
            public PlainRenderer(Context context) : base(context)
            {
            }

            internal override string ScreenText
            {
                get
                {
                    if (Element is Button button)
                        return "Button: " + button.Text;
                    if (Element is Label label)
                        return "Text: " + label.Text;
                    return null;
                }
            }

            internal override bool Tap()
            {
                if (!(Element is Button button))
                    return false;
                ((IButtonController)button).SendClicked();
                return true;
            }
        }
    }
}
