/*
 * Runs a metronome window: a swinging hand, a click tone played through NAudio, and markers for
 * notes that a DetectionController reports, checked against a chosen rudiment pattern.
 * Metronome.Click and NoteDetected are both passed to the UI thread through Dispatcher.Invoke. The
 * click path records the latest quarter-note timestamp, swings the hand and draws the
 * expected-note dots for the next quarter-note slice of the pattern. The detection path measures
 * each note against that timestamp and draws velocity, accuracy and position markers. Both paths
 * share isAnimatingTo, displayablePattern and offset, and they depend on
 * PatternDropDownOnSelectionChanged having filled selectedPatternParts and instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using NAudio.Wave;
using PT.NoteDetection;
using PT.NoteDetection.Midi;
using TORVOTEC.Patterns;
using TORVOTEC.Common;
using PT.Timing;
using PT.Timing.Util;
using PT.UI.Windows.Audio;

namespace PT.UI.Windows {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged {
        #region Constants

        /// <summary>
        /// Angles in degrees for the hand's RotateTransform: one beat sweeps the 80 degrees between
        /// FromAngle and ToAngle, and the hand rests at 180, midway between them.
        /// </summary>
        private const double FromAngle = 140;
        private const double ToAngle = 220;
        private const double RestAngle = 180;

        private const int ToneLength = 10;
        /// <summary>
        /// Every tempo change, including InitialTempo in the constructor, goes through the Tempo
        /// setter, which clamps to MinTempo..MaxTempo; tap tempo instead ignores readings outside
        /// that range.
        /// </summary>
        private const int InitialTempo = 90;
        private const int MinTempo = 50;
        private const int MaxTempo = 250;

        #endregion

        #region Members

        /// <summary>
        /// Models a metronome
        /// </summary>
        private readonly Metronome metronome;

        /// <summary>
        /// Drives the sweeping the metronome hand
        /// </summary>
        private readonly DoubleAnimation toAnimation, fromAnimation;

        /// <summary>
        /// Drives sweeping the metronome hand to its starting position when the user mouses over Start
        /// </summary>
        private readonly DoubleAnimation prepareStartAnimation, cancelStartAnimation;

        /// <summary>
        /// Generates one beat Led colour change on a beat
        /// </summary>
        private readonly ColorAnimation beatColorAnimation, noteColorAnimation;

        /// <summary>
        /// Generates a click sound
        /// </summary>
        private readonly ToneGenerator toneGenerator;

        /// <summary>
        /// Captures and evaluates notes in real time
        /// </summary>
        private readonly DetectionController detector;

        /// <summary>
        /// Built with TicksPerQuarterNote so that it reads note positions in the same tick units
        /// that UpdateNoteDetectionUi computes.
        /// </summary>
        private readonly AccuracyEvaluator accuracyEvaluator;

        /// <summary>
        /// Exists only while the metronome is running; it is created on start and then stopped,
        /// disposed and set to null on stop or when the window closes.
        /// </summary>
        private WaveOut playback;

        /// <summary>
        /// After each beat's flip, true means the hand is now moving from FromAngle to ToAngle;
        /// note angles are measured from the edge the hand just left. Reset to false on stop so the
        /// next start begins with toAnimation.
        /// </summary>
        private bool isAnimatingTo;

        /// <summary>
        /// Timestamp of the latest quarter-note click, read as Stopwatch ticks; null until the
        /// first quarter note, which keeps detected notes from being placed.
        /// </summary>
        private long? lastQuarterNoteTimestamp;

        /// <summary>
        /// Stopwatch timestamp of the previous tap; null before the first tap, so one tap alone
        /// sets no tempo.
        /// </summary>
        private long? tapTempoLastTap;

        /// <summary>
        /// Static dot for the first note of the next part, drawn at the end of the current swing
        /// and removed at the next beat.
        /// </summary>
        private UIElement nextQuarternoteIndicator;

        private Pattern selectedPattern;

        /// <summary>
        /// The selected pattern split at quarter-note boundaries, one part per beat.
        /// </summary>
        private Pattern[] selectedPatternParts;

        /// <summary>
        /// Every note of the pattern, flattened in part order, so that a running index walks
        /// through them beat after beat.
        /// </summary>
        private PatternNoteInstance[] instances;

        /// <summary>
        /// Index of the part to draw at the next click; it wraps to 0 after the last part.
        /// </summary>
        private int displayablePattern;

        /// <summary>
        /// How far the next expected note lies into the current beat, in whole-note fractions (a
        /// quarter is 1/4); any overflow past the beat carries into the next one.
        /// </summary>
        private Rational offset;

        #endregion

        #region Events

        /// <summary>
        /// Property change event for INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public int Tempo {
            get {
                return this.metronome.Tempo;
            }

            set {
                // Clamps before storing, e.g. 300 becomes 250 and 40 becomes 50, so the step
                // buttons can never push the tempo out of range.
                var tempo = Math.Max(MinTempo, Math.Min(MaxTempo, value));
                // One beat period, used as the length of each swing so that the hand reaches the
                // far edge exactly at the next click.
                var interval = new Duration(TempoMath.CalculatePeriod(tempo));

                this.fromAnimation.Duration = interval;
                this.toAnimation.Duration = interval;

                this.metronome.Tempo = tempo;

                // The detector also gets the clamped tempo, so its timing and the metronome's stay
                // in step.
                this.detector.Tempo = tempo;

                OnPropertyChanged(nameof(Tempo));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MainWindow class
        /// </summary>
        public MainWindow() {
            this.metronome = new Metronome();
            this.metronome.Click += MetronomeOnClick;

            this.Closed += MainWindowOnClosed;

            // Both swings set From explicitly, so each beat starts at an edge whatever angle the
            // hand had reached.
            this.toAnimation = new DoubleAnimation { From = FromAngle, To = ToAngle };
            this.fromAnimation = new DoubleAnimation { From = ToAngle, To = FromAngle };

            // These set only To, so they move from the hand's current angle in 100 ms and can cut
            // into each other when the mouse enters and leaves.
            this.prepareStartAnimation = new DoubleAnimation { To = FromAngle, Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100)) };
            this.cancelStartAnimation = new DoubleAnimation { To = RestAngle, Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100)) };

            var downbeatMetronomeAnimationTime = new Duration(new TimeSpan(0, 0, 0, 0, 100));
            // AutoReverse goes grey to red and back, so each flash lasts 200 ms in total.
            this.beatColorAnimation = new ColorAnimation(Color.FromRgb(0x88, 0x88, 0x88), Colors.Red, downbeatMetronomeAnimationTime) {
                AutoReverse = true,
                EasingFunction = new PowerEase {
                    EasingMode = EasingMode.EaseOut
                }
            };

            var noteMetronomeAnimationTime = new Duration(new TimeSpan(0, 0, 0, 0, 100));
            this.noteColorAnimation = new ColorAnimation(Color.FromRgb(0x88, 0x88, 0x88), Colors.Purple, noteMetronomeAnimationTime) {
                AutoReverse = true,
                EasingFunction = new PowerEase {
                    EasingMode = EasingMode.EaseOut
                }
            };

            this.toneGenerator = ToneGenerator.CreateQuarterNoteToneGenerator();
            this.detector = new DetectionController();
            this.detector.NoteDetected += DetectorOnNoteDetected;
            this.accuracyEvaluator = new AccuracyEvaluator(TimeService.TicksPerQuarterNote);
            // Sits after the animations, metronome and detector are built, because the setter
            // writes to all of them.
            Tempo = InitialTempo;

            this.InitializeComponent();
            this.PatternDropDown.ItemsSource = Rudiments.List;
        }

        #endregion

        #region Methods

        private void DetectorOnNoteDetected(object sender, NoteDetectedEventArgs e) {
            // Invoke blocks the detector's calling thread until the UI update at Render priority
            // has finished.
            Dispatcher.Invoke(DispatcherPriority.Render, new Action<NoteDetectedEventArgs>(UpdateNoteDetectionUi), e);
        }

        private void UpdateNoteDetectionUi(NoteDetectedEventArgs args) {
            // SnapshotAndReplace restarts the flash from the current colour even if the last flash
            // is still running.
            this.noteLed.Fill.BeginAnimation(SolidColorBrush.ColorProperty, this.noteColorAnimation, HandoffBehavior.SnapshotAndReplace);

            // MIDI velocity 0..127 maps to 0..1, e.g. 64 gives about 0.504.
            var normalizedVelocity = args.Note.Velocity / 127.0;
            DisplayNoteVelocityIndicator(normalizedVelocity);
            // Notes are placed only while the metronome runs, after at least one quarter-note
            // click and once capture has started.
            if (this.metronome.IsRunning && this.lastQuarterNoteTimestamp.HasValue && this.detector.StartCaptureTimestamp != null) {
                // Turns the Stopwatch timestamp difference into TimeSpan ticks of 100 ns: with
                // Frequency 10,000,000, a difference of 5,000,000 gives 5,000,000 ticks, which is
                // 0.5 s.
                var midiCaptureTime = (
                    (this.lastQuarterNoteTimestamp.Value - this.detector.StartCaptureTimestamp.Value) *
                    TimeSpan.TicksPerSecond / Stopwatch.Frequency
                );
                var midiStartTime = detector.TimeService.CalculateMidiTime(midiCaptureTime);
                // Note position relative to the latest quarter-note click, in MIDI ticks.
                var noteStart = args.Note.AbsoluteTime - midiStartTime;

                if (this.selectedPattern != null && this.selectedPattern.Count > 0) {

                    // displayablePattern has already moved past the part drawn at the latest
                    // click, so one less is the current beat's part; 0 wraps to the last part,
                    // e.g. part 3 of 4.
                    var currentPatternPart = this.displayablePattern - 1;
                    if (currentPatternPart < 0) {
                        currentPatternPart = this.selectedPatternParts.Length - 1;
                    }

                    // Position in the whole pattern: the earlier beats of the part index plus the
                    // offset inside this beat.
                    var absoluteTime = currentPatternPart * TimeService.TicksPerQuarterNote + noteStart;
                    var evaluation = this.accuracyEvaluator.Evaluate(absoluteTime, this.selectedPattern);
                    DisplayNoteAccuracyIndicator(evaluation.Item2);
                }

                // A quarter note spans the 80-degree swing, so a note half a beat after the click
                // lands 40 degrees in; Abs puts early notes on the same side as late ones.
                var noteOffset = Math.Abs(noteStart) * (ToAngle - FromAngle) / TimeService.TicksPerQuarterNote;
                var endAngle = this.isAnimatingTo ? FromAngle + noteOffset : ToAngle - noteOffset;

                DisplayDetectedNoteIndicator(endAngle, normalizedVelocity);
            }
        }

        private void DisplayNoteAccuracyIndicator(Rational delta) {
            // Centre of the canvas plus width times 4 times delta, e.g. delta 1/16 gives 0.75 of
            // the width; a delta of ±1/8 reaches an edge.
            var x = AccuracyCanvas.ActualWidth * 4 * delta.Numerator / delta.Denominator + AccuracyCanvas.ActualWidth / 2;
            var indicator = new Line {
                X1 = x,
                X2 = x,
                Y1 = 0,
                Y2 = AccuracyCanvas.ActualHeight,
                Stroke = new SolidColorBrush(Colors.AliceBlue)
            };

            // Tempo / 4 uses integer division, so 90 gives the period at 22.
            var fadeOut = new DoubleAnimation(1, 0, TempoMath.CalculatePeriod(Tempo / 4)) {
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut }
            };

            // Removing the line on completion keeps the canvas from piling up lines, one per note.
            fadeOut.Completed += (s, args) => AccuracyCanvas.Children.Remove(indicator);

            AccuracyCanvas.Children.Add(indicator);
            indicator.BeginAnimation(OpacityProperty, fadeOut);
        }

        private void DisplayNoteVelocityIndicator(double velocity) {
            // Measured from the bottom: velocity 1 draws at the top and 0 at the bottom.
            var y = this.DynamicsCanvas.ActualHeight - velocity * this.DynamicsCanvas.ActualHeight;
            var indicator = new Line {
                X1 = 0,
                X2 = DynamicsCanvas.ActualWidth,
                Y1 = y,
                Y2 = y,
                Stroke = new SolidColorBrush(Colors.AliceBlue)
            };

            var fadeOut = new DoubleAnimation(1, 0, TempoMath.CalculatePeriod(Tempo / 4)) {
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut }
            };

            fadeOut.Completed += (s, args) => DynamicsCanvas.Children.Remove(indicator);

            DynamicsCanvas.Children.Add(indicator);
            indicator.BeginAnimation(OpacityProperty, fadeOut);
        }

        private void DisplayDetectedNoteIndicator(double angle, double intensity) {
            // A spreadOffset of 12 places detected dots further out than the expected dots, which
            // use -14.
            var indicator = CreateNoteIndicator(angle, 6, 12, intensity);

            // Opacity rises from 0.1 to 1 and falls back, each way taking the period at twice the
            // tempo.
            var animation = new DoubleAnimation(0.1, 1, new Duration(TempoMath.CalculatePeriod(2 * Tempo))) {
                AutoReverse = true,
                EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut }
            };

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTargetProperty(storyboard, new PropertyPath(OpacityProperty));
            Storyboard.SetTarget(storyboard, indicator);

            // CreateNoteIndicator has already added the ellipse to IndicatorCanvas, so completion
            // only has to remove it.
            storyboard.Completed += (s, args) => this.IndicatorCanvas.Children.Remove(indicator);

            storyboard.Begin();
        }

        private UIElement DisplayExpectedNoteIndicator(double angle, bool animate, double intensity, object tag) {
            // The dot slides from 14 units inside the radius out to half of IndicatorScale's
            // height.
            const double noteOffset = -14;
            var fromY = this.IndicatorScale.Height / 2 + noteOffset;
            var toY = this.IndicatorScale.Height / 2;

            // Diameter grows with velocity, up to 7 at full intensity.
            var indicator = CreateNoteIndicator(angle, 7 * intensity, noteOffset, intensity);
            var transformGroup = (TransformGroup)indicator.RenderTransform;
            // Relies on CreateNoteIndicator putting the TranslateTransform first in the group.
            var translateTransform = (TranslateTransform)transformGroup.Children[0];
            var translateTransformName = "ExpectedNoteTransform" + translateTransform.GetHashCode();
            // SetTargetName resolves through the window's name scope, so the transform gets a name
            // built from its hash code, which is unregistered on completion.
            this.RegisterName(translateTransformName, translateTransform);

            var storyboard = new Storyboard();

            var storyboardKey = "ExpectedNoteStoryboard" + storyboard.GetHashCode();

            storyboard.Completed += (s, args) => {
                this.IndicatorCanvas.Children.Remove(indicator);
                this.Resources.Remove(storyboardKey);
                this.UnregisterName(translateTransformName);
            };

            // Kept in Resources under a per-storyboard key until completion removes it along with
            // the dot and the registered name.
            this.Resources.Add(storyboardKey, storyboard);

            var animationDuration = new Duration(TempoMath.CalculatePeriod(Tempo));
            if (animate) {
                var translateAnimation = new DoubleAnimation(fromY, toY, animationDuration);
                Storyboard.SetTargetName(translateAnimation, translateTransformName);
                Storyboard.SetTargetProperty(translateAnimation, new PropertyPath(TranslateTransform.YProperty));
                storyboard.Children.Add(translateAnimation);

                // Fades out after the slide ends; (int)(1.5 * Tempo) truncates, e.g. 91 gives 136.
                var fadeAnimation = new DoubleAnimation(1, 0, new Duration(TempoMath.CalculatePeriod((int)(1.5 * Tempo)))) {
                    BeginTime = animationDuration.TimeSpan
                };
                Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(OpacityProperty));
                Storyboard.SetTarget(fadeAnimation, indicator);
                storyboard.Children.Add(fadeAnimation);
            } else {
                // A non-animated dot keeps full opacity for one beat, after which Completed
                // removes it.
                var noteAnimation = new DoubleAnimation(1, 1, animationDuration);
                Storyboard.SetTargetProperty(noteAnimation, new PropertyPath(OpacityProperty));
                Storyboard.SetTarget(noteAnimation, indicator);
                storyboard.Children.Add(noteAnimation);
            }

            storyboard.Begin();

            return indicator;
        }

        /// <param name="spreadOffset">Offset to displace the rectangle diameter/2 in y by</param>
        private Ellipse CreateNoteIndicator(double angle, double diameter, double spreadOffset, double intensity) {

            // Centres the ellipse horizontally on Arrow and offsets its top by one radius.
            var y = Canvas.GetTop(this.Arrow) + diameter / 2;
            var x = Canvas.GetLeft(this.Arrow) + this.Arrow.Width / 2 - diameter / 2;

            var offset = IndicatorScale.Height / 2 + spreadOffset;
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(0.0, offset));
            // Translating first and then rotating about the ellipse's own centre places the dot on
            // a circle of radius offset; at 180 degrees it sits above its canvas position.
            transform.Children.Add(new RotateTransform(angle));

            // Intensity 0..1 maps to grey 127..255, e.g. 0 gives 127 and 1 gives 255.
            var intensityLevel = (byte)((0.5 + intensity / 2) * 255);
            var intensityColor = Color.FromRgb(intensityLevel, intensityLevel, intensityLevel);
            var ellipse = new Ellipse {
                Width = diameter,
                Height = diameter,
                Fill = new SolidColorBrush(intensityColor),
                RenderTransform = transform,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };

            Canvas.SetTop(ellipse, y);
            Canvas.SetLeft(ellipse, x);

            IndicatorCanvas.Children.Add(ellipse);
            return ellipse;
        }

        private void MetronomeOnClick(object sender, ClickEventArgs e) {
            if (Rational.Quarter.Equals(e.NoteDuration)) {
                // Only quarter-note clicks move the reference time that detected notes are
                // measured from.
                this.lastQuarterNoteTimestamp = e.ClickTimeTicks;
            }

            // The tone is queued before the blocking UI update, so the update does not delay it.
            this.toneGenerator.GenerateTone(ToneLength);

            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action<ClickEventArgs>(UpdateUiOnQuarternote), e);
        }

        private void UpdateUiOnQuarternote(ClickEventArgs args) {
            this.beatLed.Fill.BeginAnimation(SolidColorBrush.ColorProperty, this.beatColorAnimation, HandoffBehavior.SnapshotAndReplace);

            // Swings alternate between the two animations; the flag is flipped only after the
            // choice is made.
            Rotation.BeginAnimation(RotateTransform.AngleProperty, this.isAnimatingTo ? this.fromAnimation : this.toAnimation);
            this.isAnimatingTo = !this.isAnimatingTo;

            if (this.nextQuarternoteIndicator != null) {
                this.IndicatorCanvas.Children.Remove(this.nextQuarternoteIndicator);
            }

            // Without a pattern, each beat only flashes and swings.
            if (this.selectedPattern == null || this.selectedPattern.Count == 0) {
                return;
            }

            var currentPatternPart = this.selectedPatternParts[this.displayablePattern];
            var instanceIndex = 0;
            // Sums the sizes of earlier parts to find this part's first flattened note, e.g. sizes
            // 2, 1 and 3 with displayablePattern 2 give 3.
            for (var i = 0; i < this.displayablePattern; i++) {
                instanceIndex += this.selectedPatternParts[i].Count;
            }

            foreach (var note in currentPatternPart) {
                // Four times offset is the fraction of a beat, e.g. offset 1/8 gives 4 * 80 / 8 =
                // 40 degrees.
                var offset = 4 * (ToAngle - FromAngle) * this.offset.Numerator / this.offset.Denominator;
                var angle = this.isAnimatingTo ? FromAngle + offset : ToAngle - offset;
                DisplayExpectedNoteIndicator(angle, true, note.Velocity, this.instances[instanceIndex]);

                instanceIndex = (instanceIndex + 1) % this.instances.Length;

                this.offset += note.Duration;
            }

            // Keeps any overflow for the next beat, e.g. notes totalling 3/8 leave 1/8, so the
            // next beat's first dot sits 40 degrees in.
            this.offset -= Rational.Quarter;

            this.displayablePattern = (this.displayablePattern + 1) % this.selectedPatternParts.Length;

            // When the next part starts exactly on the beat, a static dot is drawn where the hand
            // will arrive; [0] requires that part to hold a note.
            if (this.offset.Numerator == 0) {
                var firstNote = this.selectedPatternParts[this.displayablePattern][0];
                this.nextQuarternoteIndicator = DisplayExpectedNoteIndicator(this.isAnimatingTo ? ToAngle : FromAngle, false, firstNote.Velocity, this.instances[instanceIndex]);
            }
        }

        private void PatternDropDownOnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.selectedPattern = (Pattern) this.PatternDropDown.SelectedItem;
            // A null or empty selection returns early, so the previous parts stay, but the drawing
            // code stops because it checks selectedPattern.
            if (this.selectedPattern == null || this.selectedPattern.Count == 0) {
                return;
            }

            this.displayablePattern = 0;
            this.selectedPatternParts = this.selectedPattern.Split(Rational.Quarter);
            // Filled in the same part order that UpdateUiOnQuarternote walks, so the flattened
            // indices match.
            this.instances = new PatternNoteInstance[this.selectedPattern.Count];
            var i = 0;
            for (var j = 0; j < this.selectedPatternParts.Length; j++) {
                for (var k = 0; k < this.selectedPatternParts[j].Count; k++) {
                    this.instances[i++] = new PatternNoteInstance {
                        Note = this.selectedPatternParts[j][k],
                        PatternPart = j,
                        PatternNoteIndex = k
                    };
                }
            }
            // Resets the carry so that the new pattern starts on the beat.
            this.offset = new Rational(0, 1);
        }

        /// <summary>
        /// Sets the tempo from the interval between two taps
        /// </summary>
        private void TapTempoOnMouseDown(object sender, MouseButtonEventArgs e) {
            // Note that 60s per min, and Stopwatch has ticks per second
            const long secPerMin = 60;

            var now = Stopwatch.GetTimestamp();
            if (this.tapTempoLastTap != null) {
                var diff = now - this.tapTempoLastTap;
                var multiplier = secPerMin * Stopwatch.Frequency;
                // 60 times ticks per second divided by the tap gap gives beats per minute, e.g.
                // taps 0.5 s apart give 120.
                var tempo = (int)(multiplier / diff);

                if (MinTempo <= tempo && tempo <= MaxTempo) {
                    Tempo = tempo;
                }
            }

            // Updated even when the reading was out of range, so the next tap is measured from
            // this one.
            this.tapTempoLastTap = now;
        }

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        private void OnPropertyChanged(string propertyName) {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave a null to invoke.
            var e = this.PropertyChanged;
            if (e != null) {
                e(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void MainWindowOnClosed(object sender, EventArgs e) {
            // Stops audio before the metronome so that no further tones are queued to a disposed
            // device.
            if (this.playback != null) {
                this.playback.Stop();
                this.playback.Dispose();
                this.playback = null;
            }

            if (this.metronome != null) {
                this.metronome.Stop();
            }

            if (this.detector != null) {
                this.detector.Stop();
            }
        }


        private void DetectorControlButtonOnClick(object sender, RoutedEventArgs e) {
            if (!this.detector.IsRunning) {
                this.detector.Start();
                this.DetectorControlButton.Content = "Stop";
            }
            else {
                this.detector.Stop();
                this.DetectorControlButton.Content = "Start";
            }
        }

        private void MetronomeControlButtonOnClick(object sender, RoutedEventArgs e) {
            if (!this.metronome.IsRunning) {
                this.MetronomeControlButton.Content = "Stop";
                // 50 ms latency keeps the time between a click and its sound short; the generator
                // must be playing before the metronome sends clicks.
                this.playback = new WaveOut {
                    DesiredLatency = 50
                };

                this.playback.Init(this.toneGenerator);
                this.playback.Play();
                this.metronome.Start();
            }
            else {
                this.metronome.Stop();
                // Reset so that the next start begins with toAnimation from FromAngle.
                this.isAnimatingTo = false;
                this.MetronomeControlButton.Content = "Start";
                this.playback.Stop();
                this.playback.Dispose();
                this.playback = null;
            }
        }

        /// <summary>
        /// Increases the tempo
        /// </summary>
        private void TempoIncreaseButtonOnClick(object sender, RoutedEventArgs e) {
            // If ctrl is down, increase by 10
            var count = (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)) ? 10 : 1;
            // The setter clamps the sum, so ten steps near MaxTempo stop at 250.
            Tempo += count;
        }

        /// <summary>
        /// Decreases the tempo
        /// </summary>
        private void TempoDecreaseButtonOnClick(object sender, RoutedEventArgs e) {
            // If ctrl is down, decrease by 10
            var count = (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl)) ? 10 : 1;
            Tempo -= count;
        }

        /// <summary>
        /// Prepares the metronome to start animating
        /// </summary>
        private void MetronomeControlButtonOnMouseEnter(object sender, MouseEventArgs e) {
            // Skips the preview while running, so the beat swing is not replaced.
            if (this.metronome.IsRunning) {
                return;
            }

            // Moves the hand to FromAngle, where the first toAnimation begins.
            this.Rotation.BeginAnimation(RotateTransform.AngleProperty, prepareStartAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        /// <summary>
        /// Cancels the preparation of the metronome to start animating
        /// </summary>
        private void MetronomeControlButtonOnMouseLeave(object sender, MouseEventArgs e) {
            if (this.metronome.IsRunning) {
                return;
            }

            // Returns the hand to its resting angle when the pointer leaves without starting.
            this.Rotation.BeginAnimation(RotateTransform.AngleProperty, cancelStartAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        #endregion

        #region Nested type: PatternNoteInstance

        /// <summary>
        /// Links a pattern note to its part index and its index inside that part; one is made for
        /// each note when a pattern is selected.
        /// </summary>
        private class PatternNoteInstance
        {
            #region Properties

            public Note Note { get; set; }
            public int PatternPart { get; set; }
            public int PatternNoteIndex { get; set; }

            #endregion
        }

        #endregion
    }
}
