using System;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Plugins.Resources;
using NationalInstruments.InstrumentFramework.Document.Plugins.VIHosting;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel;

namespace NationalInstruments.InstrumentFramework.Document.Plugins
{
    /// <summary>
    /// Performs all of the setup required to provide a <see cref="VIHostControl"/> as a <see cref="Definition"/>
    /// embedded UI manager.
    /// </summary>
    public class GPluginControl : Control
    {
        #region constructors / static constructor

        /// <summary>
        /// The default style key makes the theme template apply, and that template must supply the
        /// presenter part.
        /// </summary>
        static GPluginControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GPluginControl), new FrameworkPropertyMetadata(typeof(GPluginControl)));
        }

        #endregion

        #region privates

        private GPluginSession _session;
        /// <summary>
        /// Without a ContentPresenter of this name in the template, no session is created and
        /// nothing is shown.
        /// </summary>
        private const string PresenterPartName = "PART_Presenter";

        #endregion

        #region dependency properties

        /// <summary>
        /// Definition to host the AxBootstrap VI in.
        /// </summary>
        public static readonly DependencyProperty DefinitionProperty =
        DependencyProperty.Register("Definition", typeof(Definition), typeof(GPluginControl), new PropertyMetadata(null, OnDefinitionChanged));

        /// <summary>
        /// Options to instruct host of the AxBootstrap VI to customize its appearance and behavior.
        /// </summary>
        public static readonly DependencyProperty HostVIOptionsProperty =
            DependencyProperty.Register("HostVIOptions", typeof(HostVIOptions), typeof(GPluginControl), new PropertyMetadata(OnHostVIOptionsOptionsChanged));

        /// <summary>
        /// Presentation information about the AxBootstrap VI to be hosted, based on the browse settings from the
        /// AxBootstrap VI's File>VI Properties>Documentation category.
        /// </summary>
        public static readonly DependencyProperty PanelPresentationProperty =
            DependencyProperty.Register("PanelPresentation", typeof(PanelPresentation), typeof(GPluginControl), new PropertyMetadata());

        /// <summary>
        /// The runtime display name of the AxBootstrap VI, as it appears in the web panel.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register("DisplayName", typeof(string), typeof(GPluginControl), new PropertyMetadata(String.Empty, OnDisplayNamePropertyChanged));

        /// <summary>
        /// True if the AxBootstrap VI is currently running.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(GPluginControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Specifies the plugin's current Edit-time configuration.
        /// </summary>
        public static readonly DependencyProperty EditTimeConfigurationProperty =
            DependencyProperty.Register("EditTimeConfiguration", typeof(string), typeof(GPluginControl), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure, OnEditTimeConfigurationPropertyChanged));

        /// <summary>
        /// Specifies the plugin's current Run-time configuration.
        /// </summary>
        public static readonly DependencyProperty RunTimeConfigurationProperty =
            DependencyProperty.Register("RunTimeConfiguration", typeof(string), typeof(GPluginControl), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure, OnRunTimeConfigurationPropertyChanged));

        #endregion

        #region events

        /// <summary>
        /// Notifies that this control has started a session with the LV Host.
        /// </summary>
        public event EventHandler<SessionCreatedEventArgs> SessionCreated;

        #endregion

        #region definition properties

        /// <summary>
        /// Definition to host the AxBootstrap VI in.
        /// </summary>
        public Definition Definition
        {
            get { return (Definition)GetValue(DefinitionProperty); }
            set { SetValue(DefinitionProperty, value); }
        }

        /// <summary>
        /// Options to instruct host of the AxBootstrap VI to customize its appearance and behavior.
        /// </summary>
        public HostVIOptions HostVIOptions
        {
            get { return (HostVIOptions)GetValue(HostVIOptionsProperty); }
            set { SetValue(HostVIOptionsProperty, value); }
        }

        /// <summary>
        /// The runtime display name of the AxBootstrap VI, as it appears in the web panel.
        /// </summary>
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        /// <summary>
        /// Presentation information about the AxBootstrap VI to be hosted, based on the browse settings from the
        /// AxBootstrap VI's File>VI Properties>Documentation category.
        /// </summary>
        public PanelPresentation PanelPresentation
        {
            get { return (PanelPresentation)GetValue(PanelPresentationProperty); }
            set { SetValue(PanelPresentationProperty, value); }
        }

        /// <summary>
        /// True if the AxBootstrap VI is currently running.
        /// </summary>
        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        /// <summary>
        /// Specifies the plugin's current Edit-time configuration.
        /// </summary>
        public string EditTimeConfiguration
        {
            get { return (string)GetValue(EditTimeConfigurationProperty); }
            set { SetValue(EditTimeConfigurationProperty, value); }
        }

        /// <summary>
        /// Specifies the plugin's current Run-time configuration.
        /// </summary>
        public string RunTimeConfiguration
        {
            get { return (string)GetValue(RunTimeConfigurationProperty); }
            set { SetValue(RunTimeConfigurationProperty, value); }
        }

        #endregion

        #region methods

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// In simplest terms, this means the method is called just before a UI element displays in an application.
        /// For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base call comes first so that template children can be found.
            base.OnApplyTemplate();
            InitializePresenter();
        }

        #endregion

        #region dependency property callbacks

        /// <summary>
        /// After a session exists, replacing one non-null Definition with another throws, while the
        /// first assignment from null is allowed. The presenter setup is retried here because
        /// Definition, HostVIOptions and the template can arrive in any order.
        /// </summary>
        private static void OnDefinitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GPluginControl owner = (GPluginControl)d;
            owner.ThrowIfPropertyChangedAfterInitialize(e.OldValue, e.NewValue, nameof(owner.Definition));
            owner.InitializePresenter();
        }

        private static void OnHostVIOptionsOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GPluginControl owner = (GPluginControl)d;
            owner.ThrowIfPropertyChangedAfterInitialize(e.OldValue, e.NewValue, nameof(owner.HostVIOptions));
            owner.InitializePresenter();
        }

        /// <summary>
        /// Before a session exists, nothing is forwarded here. The session constructor reads
        /// DisplayName from the control instead.
        /// </summary>
        private static void OnDisplayNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GPluginControl)d;
            var activeSession = owner._session;
            if (activeSession != null)
            {
                activeSession.DisplayName = (string)e.NewValue;
            }
        }

        /// <summary>
        /// Before a session exists, the value is picked up when the session caches it from
        /// ActiveControl. The session ignores equal values, which ends the round trip when it
        /// writes the property back itself.
        /// </summary>
        private static void OnEditTimeConfigurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GPluginControl)d;
            var activeSession = owner._session;
            activeSession?.SetEditTimeConfiguration((string)e.NewValue);
        }

        private static void OnRunTimeConfigurationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (GPluginControl)d;
            var activeSession = owner._session;
            activeSession?.SetRunTimeConfiguration((string)e.NewValue);
        }

        #endregion

        #region private methods
        /// <summary>
        /// The comparison is by reference, so an equal but distinct instance, or null, counts as a
        /// change once a session exists and the old value was non-null. Assigning the same instance
        /// again never throws.
        /// </summary>
        private void ThrowIfPropertyChangedAfterInitialize(object oldValue, object newValue, string propertyName)
        {
            if (_session != null && oldValue != null && newValue != oldValue)
            {
                throw new InvalidOperationException($"Cannot change the {propertyName} of the {"GPluginControl"} property once initialized.");
            }
        }

        /// <summary>
        /// Runs from OnApplyTemplate and from both property callbacks. It only does work while
        /// there is no session, both Definition and HostVIOptions are set, and the template holds
        /// the named part, so later calls do nothing.
        /// </summary>
        private void InitializePresenter()
        {
            if (_session == null && Definition != null && HostVIOptions != null)
            {
                // GetTemplateChild returns null until the template is applied, so early property
                // callbacks skip here and OnApplyTemplate finishes the setup.
                if (GetTemplateChild(PresenterPartName) is ContentPresenter presenter)
                {
                    presenter.Content = InitializeSessionAndGetVIHostControl();
                }
            }
        }

        /// <summary>
        /// A session already registered for this Definition is reused and taken over by this
        /// control. SessionCreated is raised only for a newly created session.
        /// </summary>
        private VIHostControl InitializeSessionAndGetVIHostControl()
        {
            try
            {
                if (GPluginSessionManager.TryLookupSession(Definition, out _session))
                {
                    // Setting ActiveControl replaces the session's cached panel presentation and
                    // configurations with this control's current values.
                    _session.ActiveControl = this;
                }
                else
                {
                    _session = GPluginSessionManager.CreateSession(this);
                    SessionCreated?.Invoke(this, new SessionCreatedEventArgs(_session));
                }

                return _session.VIHostControl;
            }
            catch (UserVisibleException ex)
            {
                // Only UserVisibleException is caught. Its message goes to a standalone
                // VIHostControl that belongs to no session, and other exceptions propagate.
                var control = new VIHostControl();
                control.ShowError(ex.Message, null /* title */); // Not using the VI for error, so no need to localize title "Error".
                return control;
            }
        }
        #endregion
    }

    /// <summary>Arguments for the GenericMessageReceived event.</summary>
    public class GPluginGenericMessageEventArgs : EventArgs
    {
        /// <summary>The name of the message.</summary>
        public string Name { get; set; }

        /// <summary>The message data, a LabVIEW string is actually a byte-array so there it can contain Unicode or binary data.</summary>
        public string Data { get; set; }
    }
}
