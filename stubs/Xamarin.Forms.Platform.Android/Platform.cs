// Stand-in for Xamarin.Forms.Platform.Android's activity, platform and page renderers. Once the app is
// loaded it shows pages as the real platform does: the page on top (modal first, else the navigation
// page's current page) is laid out at the screen's size, gets its registered renderer and Appearing,
// and its title (or type) is written as a line on standard output; the page it replaces gets
// Disappearing, and pages that leave the stacks lose their renderers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Registrar = Xamarin.Forms.Internals.Registrar;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// An activity that hosts a Xamarin.Forms application.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Platform platform;

        /// <summary>
        /// Shows the application's main page, and from then on its navigation.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.platform = new Platform(this, application);
        }
    }

    /// <summary>
    /// Shows an application's pages and holds the renderers of the pages shown.
    /// </summary>
    public sealed class Platform : INavigation
    {
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private const double NavigationBarHeight = 56;
        private readonly Context context;
        private readonly Application application;
        private readonly Handler main = new Handler(Looper.MainLooper);
        private readonly List<Page> modals = new List<Page>();
        private readonly List<Page> rendered = new List<Page>();
        private readonly HashSet<Page> watched = new HashSet<Page>();
        private Page shown;
        private bool refreshPosted;

        internal Platform(Context context, Application application)
        {
            this.context = context;
            this.application = application;
            application.NavigationProxy.Inner = this;
            application.PropertyChanged += (s, e) => this.Refresh();
            this.ShowTop();
        }

        IReadOnlyList<Page> INavigation.ModalStack => this.modals;

        IReadOnlyList<Page> INavigation.NavigationStack => new Page[0];

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            Renderers.TryGetValue(element, out IVisualElementRenderer renderer) ? renderer : null;

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            if (renderer == null)
            {
                Renderers.Remove(element);
            }
            else
            {
                Renderers.AddOrUpdate(element, renderer);
            }
        }

        /// <summary>
        /// Creates the renderer registered for the element's type, if any, and gives it the element.
        /// </summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context);
            if (renderer != null)
            {
                SetRenderer(element, renderer);
                renderer.SetElement(element);
            }

            return renderer;
        }

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            this.modals.Add(modal);
            this.Refresh();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            Page modal = this.modals[this.modals.Count - 1];
            this.modals.RemoveAt(this.modals.Count - 1);
            this.Refresh();
            return Task.FromResult(modal);
        }

        Task INavigation.PushAsync(Page page) => throw Global("PushAsync");

        Task INavigation.PushAsync(Page page, bool animated) => throw Global("PushAsync");

        Task<Page> INavigation.PopAsync() => throw Global("PopAsync");

        Task<Page> INavigation.PopAsync(bool animated) => throw Global("PopAsync");

        Task INavigation.PopToRootAsync() => throw Global("PopToRootAsync");

        Task INavigation.PopToRootAsync(bool animated) => throw Global("PopToRootAsync");

        void INavigation.InsertPageBefore(Page page, Page before) => throw Global("InsertPageBefore");

        void INavigation.RemovePage(Page page) => throw Global("RemovePage");

        private static InvalidOperationException Global(string name) =>
            new InvalidOperationException($"{name} is not supported globally on Android, please use a NavigationPage.");

        private static Page Top(Page page) => page is IPageContainer<Page> container ? Top(container.CurrentPage) : page;

        private static IEnumerable<Page> Stack(Page page) =>
            page is NavigationPage navigation ? navigation.Navigation.NavigationStack.Prepend(page) : new[] { page };

        /// <summary>
        /// Shows the page now on top, once the current message has run, as the real platform
        /// switches pages after the navigation call returns.
        /// </summary>
        private void Refresh()
        {
            if (!this.refreshPosted)
            {
                this.refreshPosted = true;
                this.main.Post(this.ShowTop);
            }
        }

        private void ShowTop()
        {
            this.refreshPosted = false;
            Page root = this.modals.Count > 0 ? this.modals[this.modals.Count - 1] : this.application.MainPage;
            List<Page> present = this.modals.Prepend(this.application.MainPage).Where(p => p != null).SelectMany(Stack).ToList();
            foreach (NavigationPage navigation in present.OfType<NavigationPage>().Where(this.watched.Add))
            {
                navigation.PropertyChanged += (s, e) => this.Refresh();
            }

            Page next = root == null ? null : Top(root);
            if (next != this.shown)
            {
                (this.shown as IPageController)?.SendDisappearing();
            }

            foreach (Page gone in this.rendered.Except(present).ToList())
            {
                GetRenderer(gone)?.Dispose();
                this.rendered.Remove(gone);
            }

            if (next == null || next == this.shown)
            {
                return;
            }

            this.shown = next;
            this.Enable(next);
            Size screen = Device.Info.ScaledScreenSize;
            bool bar = root is NavigationPage && NavigationPage.GetHasNavigationBar(next);
            next.Layout(new Rectangle(0, 0, screen.Width, screen.Height - (bar ? NavigationBarHeight : 0)));
            if (GetRenderer(next) == null && CreateRendererWithContext(next, this.context) != null)
            {
                this.rendered.Add(next);
            }

            Console.Out.WriteLine($"page: {(string.IsNullOrEmpty(next.Title) ? next.GetType().Name : next.Title)}");
            ((IPageController)next).SendAppearing();
        }

        /// <summary>
        /// Marks the page and its views, now and added later, as having native views, so that
        /// Forms measures and lays them out.
        /// </summary>
        private void Enable(Page page)
        {
            if (!page.IsPlatformEnabled)
            {
                page.DescendantAdded += (s, e) =>
                {
                    if (e.Element is VisualElement element)
                    {
                        element.IsPlatformEnabled = true;
                    }
                };
            }

            foreach (VisualElement element in page.Descendants().OfType<VisualElement>().Prepend(page))
            {
                element.IsPlatformEnabled = true;
            }
        }
    }

    /// <summary>
    /// The native side of a Forms element.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    /// <summary>
    /// The element a renderer had and has.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            this.OldElement = oldElement;
            this.NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>
    /// A renderer that is an Android view group for one Forms element.
    /// </summary>
    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => this.Element;

        public global::Android.Views.View View => this;

        public void SetElement(TElement element)
        {
            TElement old = this.Element;
            this.Element = element;
            this.OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => this.SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.Element != null && Platform.GetRenderer(this.Element) == this)
            {
                Platform.SetRenderer(this.Element, null);
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The renderer of a page; custom page renderers derive from it.
    /// </summary>
    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }
}
