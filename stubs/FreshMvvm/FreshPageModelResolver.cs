// Stand-in for FreshMvvm's FreshPageModelResolver: XxxPageModel -> XxxPage by name, both built through the container and bound.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FreshTinyIoC;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        static readonly ConcurrentDictionary<Type, Type> PageTypes = new ConcurrentDictionary<Type, Type>();

        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            var pageModel = (FreshBasePageModel)FreshTinyIoCContainer.Current.Resolve(typeof(T));
            var page = (Page)FreshTinyIoCContainer.Current.Resolve(PageTypes.GetOrAdd(typeof(T), PageTypeFor));
            pageModel.BindPage(page);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }

        // Namespace ...PageModels -> ...Pages and class ...PageModel (or ...ViewModel) -> ...Page; else the same class name in any namespace.
        static Type PageTypeFor(Type pageModelType)
        {
            var name = pageModelType.Name;
            var pageName = name.EndsWith("PageModel") || name.EndsWith("ViewModel") ? name.Substring(0, name.Length - 9) + "Page" : name + "Page";
            // FreshMvvm's mapper only swaps PageModel or ViewModel for Page in the
            // assembly-qualified name and loads that one type. This one also searches referenced
            // and loaded assemblies, then takes any Page type with the same simple name.
            var fullName = (pageModelType.Namespace?.Replace("PageModels", "Pages") + "." + pageName).TrimStart('.');
            var assemblies = Assemblies(pageModelType.Assembly).ToList();
            var pageType = assemblies.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
                ?? assemblies.SelectMany(Types).FirstOrDefault(t => t.Name == pageName && typeof(Page).IsAssignableFrom(t));
            return pageType ?? throw new InvalidOperationException($"No page {fullName} found for page model {pageModelType.FullName}");
        }

        static IEnumerable<Assembly> Assemblies(Assembly first)
        {
            yield return first;
            foreach (var reference in first.GetReferencedAssemblies())
            {
                Assembly assembly = null;
                try { assembly = Assembly.Load(reference); } catch (Exception) { }
                if (assembly != null) yield return assembly;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) yield return assembly;
        }

        static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
