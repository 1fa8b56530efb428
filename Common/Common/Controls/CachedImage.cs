/*
 * Shows an image for a URL string. http and https addresses are downloaded with one shared
 * HttpClient, and their bytes are kept in a static cache keyed by the exact string; other values
 * go to ImageSource.FromFile. Setting SourceUrl starts Load at once, and after its await Load
 * checks that the URL is still current before showing anything. Every instance is listed by weak
 * reference, so DisposeImagesWithTag can find those with a tag without keeping them alive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// An image shown from SourceUrl: a web address is downloaded once and kept in memory for
    /// every image showing it, a local path is shown as is. ImageLoading is true while a download
    /// runs. Images given a DisposeTag can be let go of together with DisposeImagesWithTag.
    /// </summary>
    public class CachedImage : Image
    {
        public static readonly BindableProperty SourceUrlProperty =
            BindableProperty.Create(nameof(SourceUrl), typeof(string), typeof(CachedImage), null,
                propertyChanged: (b, o, n) => ((CachedImage)b).Load((string)n));

        /// <summary>
        /// OneWayToSource: the control sets it and bindings carry the value outward.
        /// </summary>
        public static readonly BindableProperty ImageLoadingProperty =
            BindableProperty.Create(nameof(ImageLoading), typeof(bool), typeof(CachedImage), false, BindingMode.OneWayToSource);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty FadeAnimationEnabledProperty =
            BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);

        public static readonly BindableProperty DisposeTagProperty =
            BindableProperty.Create(nameof(DisposeTag), typeof(string), typeof(CachedImage), null);

        static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Shared by every instance and emptied only by DisposeImagesWithTag; nothing else evicts
        /// entries.
        /// </summary>
        static readonly Dictionary<string, byte[]> Cache = new Dictionary<string, byte[]>();
        static readonly List<WeakReference<CachedImage>> Tagged = new List<WeakReference<CachedImage>>();

        public string SourceUrl
        {
            get => (string)GetValue(SourceUrlProperty);
            set => SetValue(SourceUrlProperty, value);
        }

        public bool ImageLoading
        {
            get => (bool)GetValue(ImageLoadingProperty);
            private set => SetValue(ImageLoadingProperty, value);
        }

        /// <summary>
        /// Decode the image no larger than the view shows it.
        /// </summary>
        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public double DownsampleHeight
        {
            get => (double)GetValue(DownsampleHeightProperty);
            set => SetValue(DownsampleHeightProperty, value);
        }

        public bool FadeAnimationEnabled
        {
            get => (bool)GetValue(FadeAnimationEnabledProperty);
            set => SetValue(FadeAnimationEnabledProperty, value);
        }

        public string DisposeTag
        {
            get => (string)GetValue(DisposeTagProperty);
            set => SetValue(DisposeTagProperty, value);
        }

        public CachedImage()
        {
            // Every instance is listed, tagged or not, because DisposeTag may be set later.
            lock (Tagged)
                Tagged.Add(new WeakReference<CachedImage>(this));
        }

        public CachedImage(string sourceUrl, bool downsampleToViewSize) : this()
        {
            // SourceUrl is set last because setting it starts Load.
            DownsampleToViewSize = downsampleToViewSize;
            SourceUrl = sourceUrl;
        }

        /// <summary>
        /// Clears the images with this tag and drops their downloads from memory.
        /// </summary>
        public static void DisposeImagesWithTag(string tag)
        {
            List<CachedImage> images;
            lock (Tagged)
            {
                // Dead references are pruned on each call; this is the only place the list
                // shrinks.
                Tagged.RemoveAll(w => !w.TryGetTarget(out _));
                // A null tag matches every image that has no DisposeTag.
                images = Tagged.Select(w => w.TryGetTarget(out var image) ? image : null)
                    .Where(image => image != null && image.DisposeTag == tag)
                    .ToList();
            }

            foreach (var image in images)
            {
                lock (Cache)
                {
                    // Removing the bytes makes the next load of that URL download again. Other
                    // images still showing it keep the bytes through their own source.
                    if (image.SourceUrl != null)
                        Cache.Remove(image.SourceUrl);
                }
                image.Source = null;
            }
        }

        async void Load(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Source = null;
                ImageLoading = false;
                return;
            }

            // Anything that is not an absolute http or https URL is treated as a file. A file URI
            // is reduced to its local path, and a relative name such as "icon.png", which fails
            // TryCreate, is passed unchanged.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.IsFile || !(uri.Scheme == "http" || uri.Scheme == "https"))
            {
                Source = ImageSource.FromFile(uri != null && uri.IsFile ? uri.LocalPath : url);
                ImageLoading = false;
                return;
            }

            byte[] bytes;
            lock (Cache)
                Cache.TryGetValue(url, out bytes);

            // Two loads of the same uncached URL both download, and the later cache write wins.
            if (bytes == null)
            {
                ImageLoading = true;
                try
                {
                    bytes = await Http.GetByteArrayAsync(uri);
                    lock (Cache)
                        Cache[url] = bytes;
                }
                catch (Exception)
                {
                    // Any failure shows no image instead of throwing out of this async void
                    // method.
                    bytes = null;
                }
            }

            // A newer SourceUrl may have been set while this one downloaded.
            if (url != SourceUrl)
                return;

            // The factory makes a fresh MemoryStream on every call, so the source can be read more
            // than once over the same cached bytes.
            Source = bytes == null ? null : ImageSource.FromStream(() => new MemoryStream(bytes));
            ImageLoading = false;
        }
    }
}
