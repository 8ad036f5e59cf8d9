/*
 * Adapts the OpenTok Android SDK to BaseOpenTokVideoEngineWrapper. It builds and connects one
 * Session, publishes local audio and video through a PublisherKit, and subscribes to remote
 * streams through SubscriberKits. SDK callbacks are translated into SessionState,
 * SetLocalMediaState and SetRemoteMediaState updates on the base class. Streams the session
 * announces wait in subscriberStreams until they are dropped, so SubscribeToRemoteMedia works only
 * for a stream id already received. Builders and views are handled on the main thread, and
 * Initialize must supply the Android Context before ConnectToSession runs.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Com.Opentok.Android;
using DorveRex.Core;
using static DorveRex.Core.Dependentor;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;

using PublisherKit = Com.Opentok.Android.PublisherKit;

namespace DorveRex.Droid.Services
{
    public class AndroidOpenTokVideoEngineWrapper : BaseOpenTokVideoEngineWrapper
    {
        /// <summary>
        /// Subscribers created by SubscribeToRemoteMedia, keyed by stream id. They stay here,
        /// handlers attached, until DestroyRemoteMediaSubscriber detaches them and removes the
        /// entry.
        /// </summary>
        private readonly Dictionary<string, SubscriberKit> subscriberKits = new Dictionary<string, SubscriberKit>();
        /// <summary>
        /// Streams reported by StreamReceived, keyed by stream id. An entry is removed on
        /// StreamDropped.
        /// </summary>
        private readonly Dictionary<string, Stream> subscriberStreams = new Dictionary<string, Stream>();

        private Context appContext;
        /// <summary>
        /// Null until the queued action in ConnectToSession runs, and null again after
        /// DestroySession. DisconnectFromSession, PublishLocalMedia, UnPublishLocalMedia and the
        /// subscribe calls use it directly, so they need that action to have run.
        /// </summary>
        Session session;

        VidyoConnectionSettings currentSettings;
        PublisherKit publisherKit;

        public override void Initialize(object context)
        {
            // The object must be an Android Context; every Session, Publisher and Subscriber
            // builder is created with it.
            appContext = (Context)context;
        }

        public override void OrientationChanged(PageOrientation orientation)
        {

        }

        public override void Uninitialize()
        {
        }

        public override void ApplicationEnteredBackground()
        {
            // The null-conditional makes these lifecycle calls no-ops before the session is built
            // and after DestroySession.
            session?.OnPause();
        }

        public override void ApplicationEnteredForeground()
        {
            session?.OnResume();
        }

        public override void ConnectToSession(string token, string currentConfId, string serverAddress, string apiKey, VidyoConnectionSettings settings)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: Connect, currentConfId: {currentConfId}, apiKey: {apiKey}");
            // Each conference gets its own sub-logger. The session and publisher handlers log
            // through it, so they rely on this assignment having happened.
            logger = Logger.Current.CreateSubLogger(EventLogName.VideoSession, currentConfId);
            currentSettings = settings;

            // The session is built in a queued main-thread action, so this method returns before
            // the session exists. The connect result arrives later through Connected or Error.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                // Disposing the builder after Build leaves the built session in use.
                using (var builder = new Session.Builder(appContext, apiKey, currentConfId))
                {
                    session = builder.Build();
                    // Handlers are attached before Connect so that no early callback is lost.
                    session.Connected += OnConnectedToSession;
                    session.Disconnected += OnDisconnectedFromSession;
                    session.Error += OnSessionError;
                    session.ConnectionCreated += this.OnRemoteParticipantJoinedSession;
                    session.ConnectionDestroyed += this.OnRemoteParticipantLeftSession;
                    session.StreamReceived += OnRemoteParticipantPublishedStreamInSession;
                    session.StreamDropped += OnRemoteParticipantStreamDropped;

                    session.Connect(token);
                }
            });
        }

        public override void DisconnectFromSession()
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: DisconnectFromSession");
            session.Disconnect();
        }

        /// <summary>
        /// Detaches exactly the handlers ConnectToSession attached, so the dropped session no
        /// longer calls into this wrapper. It does not disconnect, so DisconnectFromSession belongs
        /// before it.
        /// </summary>
        public override void DestroySession()
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: DestroySession");
            session.ConnectionCreated -= this.OnRemoteParticipantJoinedSession;
            session.ConnectionDestroyed -= this.OnRemoteParticipantLeftSession;
            session.StreamReceived -= OnRemoteParticipantPublishedStreamInSession;
            session.StreamDropped -= OnRemoteParticipantStreamDropped;
            session.Connected -= OnConnectedToSession;
            session.Disconnected -= OnDisconnectedFromSession;
            session.Error -= OnSessionError;
            publisherKit = null;
            session = null;

            // Destroyed is reported only after the session and publisher references are cleared.
            SessionState = OpenTokVideoSessionState.Destroyed;
        }

        private void OnConnectedToSession(object sender, Session.ConnectedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: Connected");
            logger.LogInfo("Connected to OpenTok session");
            SessionState = OpenTokVideoSessionState.Connected;
        }

        private void OnDisconnectedFromSession(object sender, Session.DisconnectedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: Session disconnected");
            logger.LogInfo("Disconnected from OpenTok session");
            SessionState = OpenTokVideoSessionState.Disconnected;
        }

        private void OnSessionError(object sender, Session.ErrorEventArgs e)
        {
            // P0 is the session and P1 the OpenTok error. Any session error, including a failed
            // connect, moves SessionState to Error.
            System.Diagnostics.Trace.WriteLine($"OpenTok: session error, domain: {e.P1.ErrorDomain}, error: {e.P1.GetErrorCode()}, message: {e.P1.Message}, sessionId: {e.P0.SessionId}");
            logger.LogInfo($"Failed to connect to OpenTok session, domain: {e.P1.ErrorDomain}, error: {e.P1.GetErrorCode()}, message: {e.P1.Message}");
            SessionState = OpenTokVideoSessionState.Error;
        }

        private void OnRemoteParticipantPublishedStreamInSession(object sender, Session.StreamReceivedEventArgs e)
        {
            var stream = e.P1;
            var streamId = stream.StreamId;

            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantPublishedStreamInSession, streamId: {streamId}");

            // The indexer assignment means a repeated stream id replaces the stored stream instead
            // of throwing.
            subscriberStreams[streamId] = stream;
            SetRemoteMediaState(streamId, OpenTokRemoteMediaState.StreamPublished);
        }

        private void OnRemoteParticipantStreamDropped(object sender, Session.StreamDroppedEventArgs e)
        {
            var streamId = e.P1.StreamId;

            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantStreamDropped, streamId: {streamId}");

            // The state is reported before the stream is forgotten. Any subscriber kit for this id
            // stays in subscriberKits until DestroyRemoteMediaSubscriber.
            SetRemoteMediaState(streamId, OpenTokRemoteMediaState.StreamDropped);
            subscriberStreams.Remove(streamId);
        }

        public override void PublishLocalMedia()
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: PublishLocalMedia");
            // The publisher is built on the main thread because its View goes into LocalWindow.
            // session must already exist when this action runs.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                using (var builder = new Publisher.Builder(appContext).Name("Cyvimex"))
                {
                    publisherKit = builder.Build();
                    publisherKit.PublishVideo = true;
                    publisherKit.PublishAudio = true;
                    // Asks the SDK to scale the video to fill the view.
                    publisherKit.SetStyle("STYLE_VIDEO_SCALE", "STYLE_VIDEO_FILL");

                    publisherKit.Error += OnPublishingError;
                    publisherKit.StreamCreated += OnLocalMediaPublished;
                    publisherKit.StreamDestroyed += OnLocalMediaUnPublished;
                    publisherKit.AudioLevel += PublisherKit_AudioLevel;

                    LocalWindow.SetSubView(publisherKit.View);

                    session.Publish(publisherKit);
                }
            });
        }

        public override void UnPublishLocalMedia()
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: UnPublishLocalMedia");

            // The result is reported later: StreamDestroyed reaches OnLocalMediaUnPublished, which
            // sets UnPublished.
            session.Unpublish(publisherKit);
        }

        public override void DestroyLocalMediaPublisher()
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: DestroyLocalMediaPublisher");
            // Removing the view is queued to the main thread, but the handlers are detached and
            // publisherKit cleared right away, so the view may disappear after this method
            // returns.
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                LocalWindow.UnSetSubView();
            });
            publisherKit.Error -= OnPublishingError;
            publisherKit.StreamCreated -= OnLocalMediaPublished;
            publisherKit.StreamDestroyed -= OnLocalMediaUnPublished;
            publisherKit.AudioLevel -= PublisherKit_AudioLevel;
            publisherKit = null;
        }

        private void OnLocalMediaPublished(object sender, PublisherKit.StreamCreatedEventArgs e)
        {
            var streamId = e.P1.StreamId;
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnLocalMediaPublished, streamId: {streamId}");
            logger.LogInfo($"OpenTok: OnLocalMediaPublished, streamId: {streamId}");
            SetLocalMediaState(OpenTokLocalMediaState.Published);
        }

        private void OnLocalMediaUnPublished(object sender, PublisherKit.StreamDestroyedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnLocalMediaUnPublished, streamId: {e.P1.StreamId}");
            SetLocalMediaState(OpenTokLocalMediaState.UnPublished);
        }

        private void OnPublishingError(object sender, PublisherKit.ErrorEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnPublishingError, domain: {e.P1.ErrorDomain}, error: {e.P1.GetErrorCode()}, message: {e.P1.Message}, name: {e.P0.Name}");
            logger.LogInfo($"Failed to publish local stream to OpenTok session, domain: {e.P1.ErrorDomain}, error: {e.P1.GetErrorCode()}, message: {e.P1.Message}, name: {e.P0.Name}");
            SetLocalMediaState(OpenTokLocalMediaState.PublishingFailed);
        }

        /// <summary>
        /// The whole body runs on the main thread. A stream id never received, or already dropped,
        /// does nothing.
        /// </summary>
        public override void SubscribeToRemoteMedia(string streamId)
        {
            Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
            {
                if (subscriberStreams.TryGetValue(streamId, out var stream))
                {
                    System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, streamId: {streamId}");
                    using (var builder = new Subscriber.Builder(appContext, stream))
                    {
                        System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, building");
                        var subscriberKit = builder.Build();
                        subscriberKit.SubscribeToAudio = true;
                        subscriberKit.SubscribeToVideo = true;
                        subscriberKit.SetStyle("STYLE_VIDEO_SCALE", "STYLE_VIDEO_FILL");
                        System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, subscribing to events");
                        subscriberKit.Connected += OnRemoteParticipantStreamConnected;
                        subscriberKit.Error += OnSubscriberKitConnectionError;
                        subscriberKit.StreamDisconnected += OnRemoteParticipantCameraInterrupted;
                        subscriberKit.SubscriberDisconnected += OnUnsubscribed;
                        subscriberKit.AudioLevel += SubscriberKit_AudioLevel;

                        // local array of subscriber kits to track and managage
                        System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, adding to subscriberKits");
                        // The key is the kit's own stream id. Subscribing twice to the same stream
                        // without DestroyRemoteMediaSubscriber in between makes Add throw.
                        subscriberKits.Add(subscriberKit.Stream.StreamId, subscriberKit);

                        System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, subscribing");
                        session.Subscribe(subscriberKit);
                        System.Diagnostics.Trace.WriteLine($"OpenTok: SubscribeToRemoteMedia, SetSubView");
                        // The remote view is attached only after Subscribe has been requested.
                        // Subscribed is reported later by OnRemoteParticipantStreamConnected.
                        RemoteWindow.SetSubView(subscriberKit.View);
                    }
                }
            });
        }

        public override void UnSubscribeFromRemoteMedia(string streamId)
        {
            // Unknown ids are ignored. The kit stays in subscriberKits, so
            // DestroyRemoteMediaSubscriber can still detach it. UnSubscribed is set here at once,
            // and OnUnsubscribed may set it again when the SDK confirms.
            if (subscriberKits.TryGetValue(streamId, out var subscriberKit))
            {
                System.Diagnostics.Trace.WriteLine($"OpenTok: UnSubscribeFromRemoteMedia, streamId: {streamId}");
                session.Unsubscribe(subscriberKit);
                SetRemoteMediaState(streamId, OpenTokRemoteMediaState.UnSubscribed);
            }
        }

        /// <summary>
        /// Meant to follow UnSubscribeFromRemoteMedia. It clears the remote view, detaches every
        /// handler SubscribeToRemoteMedia attached, and forgets the kit.
        /// </summary>
        public override void DestroyRemoteMediaSubscriber(string streamId)
        {
            if (subscriberKits.TryGetValue(streamId, out var subscriberKit))
            {
                System.Diagnostics.Trace.WriteLine($"OpenTok: DestroyRemoteMediaSubscriber, streamId: {streamId}");

                Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() =>
                {
                    RemoteWindow.UnSetSubView();
                });
                subscriberKit.Connected -= OnRemoteParticipantStreamConnected;
                subscriberKit.Error -= OnSubscriberKitConnectionError;
                subscriberKit.StreamDisconnected -= OnRemoteParticipantCameraInterrupted;
                subscriberKit.SubscriberDisconnected -= OnUnsubscribed;
                subscriberKit.AudioLevel -= SubscriberKit_AudioLevel;

                subscriberKits.Remove(streamId);
            }
        }

        private void OnRemoteParticipantStreamConnected(object sender, SubscriberKit.ConnectedEventArgs e)
        {
            // Stream can be null here, in which case a null stream id is passed on to
            // SetRemoteMediaState.
            var streamId = e.P0.Stream?.StreamId;
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantStreamConnected, streamId: {streamId}");
            SetRemoteMediaState(streamId, OpenTokRemoteMediaState.Subscribed);
        }

        private void SubscriberKit_AudioLevel(object sender, SubscriberKit.AudioLevelEventArgs e)
        {
            // Levels at or below 0.001 are skipped as silence. For example, 0.0005 is ignored and
            // 0.1234 is shown as "0.123".
            if (0.001 < e.P1)
            {
                SetDebugParam("SubAudio", $"{e.P1:f3}");
            }
        }


        private void OnSubscriberKitConnectionError(object sender, SubscriberKit.ErrorEventArgs e)
        {
            var streamId = e.P0.Stream?.StreamId;
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnSubscriberKitConnectionError, streamId: {streamId}");
            SetRemoteMediaState(streamId, OpenTokRemoteMediaState.SubscribingFailed);
        }

        private void OnUnsubscribed(object sender, SubscriberKit.SubscriberListenerDisconnectedEventArgs e)
        {
            var streamId = e.P0.Stream?.StreamId;
            System.Diagnostics.Trace.WriteLine($"OpenTok: SubscriberKit_SubscriberDisconnected, streamId: {streamId}");
            SetRemoteMediaState(streamId, OpenTokRemoteMediaState.UnSubscribed);
        }

        /// <summary>
        /// Only traced; it changes no state.
        /// </summary>
        private void OnRemoteParticipantCameraInterrupted(object sender, SubscriberKit.StreamListenerDisconnectedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantCameraInterrupted, streamId: {e.P0.Stream?.StreamId}");
        }

        /// <summary>
        /// Participants joining or leaving are only traced. Stream state comes from StreamReceived
        /// and StreamDropped instead.
        /// </summary>
        private void OnRemoteParticipantLeftSession(object sender, Session.ConnectionDestroyedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantLeftSession, connectionId: {e.P1.ConnectionId}");
        }

        private void OnRemoteParticipantJoinedSession(object sender, Session.ConnectionCreatedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"OpenTok: OnRemoteParticipantJoinedSession, connectionId: {e.P1.ConnectionId}");
        }

        private void PublisherKit_AudioLevel(object sender, PublisherKit.AudioLevelEventArgs e)
        {
            // Same filter as the subscriber level: only values above 0.001 are shown, formatted to
            // three decimals.
            if (0.001 < e.P1)
            {
                SetDebugParam("PubAudio", $"{e.P1:f3}");
            }
        }
    }
}
