/*
 * Adds full-screen HTML5 video to a WebView. VideoEnabledWebView keeps the
 * VideoEnabledWebChromeClient passed to SetWebChromeClient. On the first load of any kind, it
 * registers a JavaScript bridge named _VideoEnabledWebView so that page script can report when a
 * video ends. VideoEnabledWebChromeClient swaps the activity's non-video view for a video
 * container when the page asks for a custom view. It restores the view on hide, when a native
 * VideoView completes or fails, when the bridge reports an end, or from OnBackPressed.
 * isVideoFullscreen records which layout is showing, and an optional ToggledFullscreenCallback
 * hears each switch. The client should be set before the first load, because the bridge captures
 * it at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using Android.Media;

namespace com.lorvetec.app
{
    /// <summary>
    /// Provides access to HTML5 video methods.
    /// </summary>
    public class VideoEnabledWebView : WebView
    {
        /// <summary>
        /// Set only by SetWebChromeClient: to a client whose type matches exactly, or to null.
        /// </summary>
        public VideoEnabledWebChromeClient videoEnabledWebChromeClient;

        /// <summary>
        /// Makes sure the bridge is added once per view, whichever load method runs first.
        /// </summary>
        private bool addedJavascriptInterface;

        public VideoEnabledWebView(Android.Content.Context context)
            : base(context)
        {
            addedJavascriptInterface = false;
        }

        public VideoEnabledWebView(Android.Content.Context context, Android.Util.IAttributeSet attrs)
            : base(context, attrs)
        {
            addedJavascriptInterface = false;
        }

        public VideoEnabledWebView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            addedJavascriptInterface = false;
        }

        public bool IsVideoFullscreen()
        {
            // False whenever no video client has been stored.
            return videoEnabledWebChromeClient != null && videoEnabledWebChromeClient.isVideoFullscreen;
        }

        public override void SetWebChromeClient(WebChromeClient client)
        {
            // JavaScript is switched on here because detecting the end of a video depends on
            // injected script.
            Settings.JavaScriptEnabled = true;
            // This is an exact type match, so a subclass of VideoEnabledWebChromeClient is passed
            // on but not stored. A null client clears the stored one.
            if (client == null || client.GetType() == typeof(VideoEnabledWebChromeClient))
            {
                this.videoEnabledWebChromeClient = (VideoEnabledWebChromeClient)client;
            }
            base.SetWebChromeClient(client);
        }

        /// <summary>
        /// Every load path registers the bridge first, so script on the page can reach it from the
        /// first load.
        /// </summary>
        public override void LoadData(string data, string mimeType, string encoding)
        {
            AddJavascriptInterface();
            base.LoadData(data, mimeType, encoding);
        }

        public override void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            AddJavascriptInterface();
            base.LoadDataWithBaseURL(baseUrl, data, mimeType, encoding, historyUrl);
        }

        public override void LoadUrl(string url)
        {
            AddJavascriptInterface();
            base.LoadUrl(url);
        }

        /// <summary>
        /// Lower-case overload for loading a URL with extra HTTP headers; it also registers the
        /// bridge first.
        /// </summary>
        public void loadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            AddJavascriptInterface();
            base.LoadUrl(url, additionalHttpHeaders);
        }

        private void AddJavascriptInterface()
        {
            if (!addedJavascriptInterface)
            {
                // The bridge holds the client value as it is at this moment; a client set after
                // the first load is not seen by it. The name must match the one the injected
                // script calls.
                AddJavascriptInterface(new JavascriptInterface(this.videoEnabledWebChromeClient), "_VideoEnabledWebView");
                addedJavascriptInterface = true;
            }
        }

        private class JavascriptInterface : Java.Lang.Object
        {
            private VideoEnabledWebChromeClient videoEnabledWebChromeClient;

            public JavascriptInterface(VideoEnabledWebChromeClient videoEnabledWebChromeClient)
            {
                this.videoEnabledWebChromeClient = videoEnabledWebChromeClient;
            }

            /// <summary>
            /// Bridge calls arrive off the UI thread, so hiding the view is posted to the main
            /// looper. Exported under the name the injected script calls.
            /// </summary>
            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("notifyVideoEnd")]
            public void NotifyVideoEnd()
            {
                // This code is not executed in the UI thread, so we must force that to happen
                using (Handler handler = new Handler(Looper.MainLooper))
                {
                    handler.Post(() =>
                    {
                        if (videoEnabledWebChromeClient != null)
                        {
                            videoEnabledWebChromeClient.OnHideCustomView();
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Custom Chrome client to add support for HTML5 video within our WebView.
    /// </summary>
    public class VideoEnabledWebChromeClient : WebChromeClient, MediaPlayer.IOnPreparedListener, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnErrorListener
    {
        /// <summary>
        /// Hidden while a video is full screen.
        /// </summary>
        private View activityNonVideoView;

        /// <summary>
        /// Receives the video container while full screen, then has it removed on hide.
        /// </summary>
        private ViewGroup activityVideoView;

        /// <summary>
        /// Optional view shown while a native video prepares.
        /// </summary>
        private View loadingView;

        /// <summary>
        /// Needed only for the script-injection branch; set only by the four-argument constructor.
        /// </summary>
        private VideoEnabledWebView webView;

        /// <summary>
        /// Held only while full screen; cleared on hide.
        /// </summary>
        private FrameLayout videoViewContainer;

        private ICustomViewCallback videoViewCallback;

        private ToggledFullscreenCallback toggledFullscreenCallback;

        /// <summary>
        /// Indicates if the video is being displayed using a custom view (typically full-screen)
        /// </summary>
        public bool isVideoFullscreen { get; set; }

        /// <summary>
        /// This constructor leaves the views null, so a FrameLayout custom view would throw when it
        /// is shown.
        /// </summary>
        public VideoEnabledWebChromeClient()
        {
        }

        /// <summary>
        /// Creates a new VideoEnabledWebChromeClient.
        /// </summary>
        /// <param name="activityNonVideoView">A View representing the layout of the main activity view that does not contain video. Typically you would like to give this a layout ID in your main activity XML layout file.</param>
        /// <param name="activityVideoView">A ViewGroup representing the layout of the main activity view that <b>does</b> contain video. Typically you would like to this give this a layout ID in your main activity XML layout file.</param>
        public VideoEnabledWebChromeClient(View activityNonVideoView, ViewGroup activityVideoView)
        {
            this.activityNonVideoView = activityNonVideoView;
            this.activityVideoView = activityVideoView;
            this.loadingView = null;
            this.webView = null;
            this.isVideoFullscreen = false;
        }

        /// <summary>
        /// Creates a new VideoEnabledWebChromeClient.
        /// </summary>
        /// <param name="activityNonVideoView">A View representing the layout of the main activity view that does not contain video. Typically you would like to give this a layout ID in your main activity XML layout file.</param>
        /// <param name="activityVideoView">A ViewGroup representing the layout of the main activity view that <b>does</b> contain video. Typically you would like to this give this a layout ID in your main activity XML layout file.</param>
        /// <param name="loadingView">View that will be shown while the fullscreen video loads (if applicable). Your main activity layout XML needs to include this view (e.g. a FrameLayout) in the same hierarchy as your WebView.</param>
        public VideoEnabledWebChromeClient(View activityNonVideoView, ViewGroup activityVideoView, View loadingView)
        {
            this.activityNonVideoView = activityNonVideoView;
            this.activityVideoView = activityVideoView;
            this.loadingView = loadingView;
            this.webView = null;
            this.isVideoFullscreen = false;
        }

        /// <summary>
        /// Creates a new VideoEnabledWebChromeClient.
        /// </summary>
        /// <param name="activityNonVideoView">A View representing the layout of the main activity view that does not contain video. Typically you would like to give this a layout ID in your main activity XML layout file.</param>
        /// <param name="activityVideoView">A ViewGroup representing the layout of the main activity view that <b>does</b> contain video. Typically you would like to this give this a layout ID in your main activity XML layout file.</param>
        /// <param name="loadingView">View that will be shown while the fullscreen video loads (if applicable). Your main activity layout XML needs to include this view (e.g. a FrameLayout) in the same hierarchy as your WebView.</param>
        /// <param name="webView">Your WebView instance (also necessary to enable HTML5 video full-screen-in-widescreen which YouTube usually requires).</param>
        public VideoEnabledWebChromeClient(View activityNonVideoView, ViewGroup activityVideoView, View loadingView, VideoEnabledWebView webView)
        {
            this.activityNonVideoView = activityNonVideoView;
            this.activityVideoView = activityVideoView;
            this.loadingView = loadingView;
            this.webView = webView;
            this.isVideoFullscreen = false;
        }

        /// <summary>
        /// Set the toggled fullscreen callback.
        /// </summary>
        /// <param name="callback">The callback to be set.</param>
        public void SetOnToggledFullscreen(ToggledFullscreenCallback callback)
        {
            this.toggledFullscreenCallback = callback;
        }

        /// <summary>
        /// Acts only when the view's type is exactly FrameLayout; any other view is ignored and its
        /// callback is not kept.
        /// </summary>
        public override void OnShowCustomView(View view, ICustomViewCallback callback)
        {
            if (view.GetType() == typeof(Android.Widget.FrameLayout))
            {
                Android.Widget.FrameLayout frameLayout = (Android.Widget.FrameLayout)view;
                // A frame with no focused child gets neither the listeners nor the script.
                View focusedChild = frameLayout.FocusedChild;

                // Save video related variables
                this.isVideoFullscreen = true;
                this.videoViewContainer = frameLayout;
                this.videoViewCallback = callback;

                // Hide the non-video view, add the video view, and show it
                activityNonVideoView.Visibility = ViewStates.Invisible;
                activityVideoView.AddView(videoViewContainer, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
                activityVideoView.Visibility = ViewStates.Visible;

                // A native VideoView gets this object as its listener, so OnPrepared hides the
                // loading view and OnCompletion leaves full screen.
                if (focusedChild?.GetType() == typeof(Android.Widget.VideoView))
                {
                    // android.widget.VideoView (typically API level <11)
                    Android.Widget.VideoView videoView = (Android.Widget.VideoView)focusedChild;

                    // Handle all the required events
                    videoView.SetOnPreparedListener(this);
                    videoView.SetOnCompletionListener(this);
                    videoView.SetOnErrorListener(this);
                }
                else if (webView != null && webView.Settings.JavaScriptEnabled && focusedChild?.GetType() == typeof(Android.Views.SurfaceView))
                {
                    // YouTube video detected (typically API level 11+) - Force-play the video
                    string js = "javascript:";
                    js += "var _ytrp_html5_video_last;";
                    js += "var _ytrp_html5_video = document.getElementsByTagName('video')[0];";
                    js += "if (_ytrp_html5_video != undefined && _ytrp_html5_video != _ytrp_html5_video_last) {";
                    js += "_ytrp_html5_video_last = _ytrp_html5_video;";
                    js += "function _ytrp_html5_video_ended() {";
                    js += "_VideoEnabledWebView.notifyVideoEnd();"; // Must match Javscript interface name and method of VideoEnableWebView
                    js += "}";
                    js += "_ytrp_html5_video.addEventListener('ended', _ytrp_html5_video_ended);";
                    js += "}";

                    // Loading through VideoEnabledWebView also makes sure the bridge exists before
                    // the script runs.
                    webView.LoadUrl(js);
                }

                // Notify full-screen change
                if (toggledFullscreenCallback != null)
                {
                    toggledFullscreenCallback.ToggledFullscreen(true);
                }
            }
        }

        /// <summary>
        /// Forwards to the two-argument version; requestedOrientation is ignored.
        /// </summary>
        public void OnShowCustomView(View view, int requestedOrientation, ICustomViewCallback callback)
        {
            OnShowCustomView(view, callback);
        }

        public override void OnHideCustomView()
        {
            // Acts only while full screen, so a second call, for example back followed by
            // completion, does nothing.
            if (this.isVideoFullscreen)
            {
                this.activityVideoView.Visibility = ViewStates.Invisible;
                this.activityVideoView.RemoveView(videoViewContainer);

                this.activityNonVideoView.Visibility = ViewStates.Visible;

                // The framework callback is told the view is hidden unless its type name contains
                // the given fragment.
                if (this.videoViewCallback != null && videoViewCallback.GetType().Name.Contains("chro.chromium.") == false)
                {
                    this.videoViewCallback.OnCustomViewHidden();
                }

                // State is reset after the callback and before the listener is told, so the
                // listener sees isVideoFullscreen as false.
                this.isVideoFullscreen = false;
                this.videoViewContainer = null;
                this.videoViewCallback = null;

                if (this.toggledFullscreenCallback != null)
                {
                    this.toggledFullscreenCallback.ToggledFullscreen(false);
                }
            }
        }

        /// <summary>
        /// Provides a loading view when the custom view is being displayed.
        /// </summary>
        public override View VideoLoadingProgressView
        {
            get { return GetVideoLoadingProgressView(); }
        }

        public View GetVideoLoadingProgressView()
        {
            // Shows and returns the supplied loading view, or falls back to the base
            // WebChromeClient's default view.
            if (loadingView != null)
            {
                loadingView.Visibility = ViewStates.Visible;
                return loadingView;
            }
            else
            {
                return base.VideoLoadingProgressView;
            }
        }

        /// <summary>
        /// When a video is about to play.
        /// </summary>
        public void OnPrepared(MediaPlayer mp)
        {
            // Hides the loading view once the native player is ready.
            if (loadingView != null)
            {
                loadingView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// When the video playback completes.
        /// </summary>
        public void OnCompletion(MediaPlayer mp)
        {
            OnHideCustomView();
        }

        /// <summary>
        /// When an error occurs during fullscreen.
        /// </summary>
        public bool OnError(MediaPlayer mp, MediaError what, int extra)
        {
            // Returning false makes MediaPlayer call OnCompletion next, so a playback error also
            // leaves full screen.
            return false;
        }

        /// <summary>
        /// Notifies the class that the back key has been pressed by the user. This must be called from the Activity's onBackPressed(), and if it returns false, the activity itself should handle it. Otherwise don't do anything.
        /// </summary>
        /// <returns>Returns true if the event was handled, or false if was not (video view is not visible)</returns>
        public bool OnBackPressed()
        {
            // Example: while full screen, the first back press restores the normal layout and
            // returns true; the next press returns false, so the activity handles it.
            if (this.isVideoFullscreen)
            {
                OnHideCustomView();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Told true when video enters full screen and false when it leaves.
        /// </summary>
        public interface ToggledFullscreenCallback
        {
            void ToggledFullscreen(bool fullscreen);
        }
    }
}
