/*
 * Code-behind for a WPF dialog that edits a linear or radial gradient. It binds to itself and
 * keeps the gradient's stops in an observable list. Each stop's property changes are routed
 * through UpdateGradation, which copies the stops into the gradient, keeps their positions in
 * order and repaints the preview. Angle, X and Y are stored in fields even when the current
 * gradient type does not use them, so switching between linear and radial carries the last values
 * over. FillColor sets the working gradient and is also read back as the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

using PreCad.Shape.Style;
using PreCad.Utility;
using PreCad.Properties;

namespace PreCad.UI.Dialog
{
    partial class GradationDialog2 : Window , INotifyPropertyChanged
    {

        /// <summary>
        /// Stops shown and edited in the dialog; adding a stop here subscribes to its changes, and
        /// removing it unsubscribes.
        /// </summary>
        public ObservableCollection<PreCad.Shape.Style.Gradient.GradientStop> StopList { get; } = new ObservableCollection<Gradient.GradientStop>();


        private Gradient mGradation = new LinearGradient(new List<Gradient.GradientStop>()
        {
            new Gradient.GradientStop(0.0f, unchecked((int)0xFF000000)) ,
            new Gradient.GradientStop(1.0f, unchecked((int)0xFFFFFFFF))

        }, 0.0f);

        private double mAngle;
        private double mX = 0.5;
        private double mY = 0.5;


        /// <summary>
        /// The data context is set before InitializeComponent so the XAML bindings resolve against
        /// this instance. Each validator returns null when the input is in range and a resource
        /// error message otherwise.
        /// </summary>
        public GradationDialog2()
        {
            this.DataContext = this;
            InitializeComponent();

            this.Part_Angle.ValueValidator = x => this.IsAngleValid(x) ? null : Properties.Resources.Error_GradationAngle;
            this.Part_X.ValueValidator = x => this.IsCenterValid(x) ? null : Properties.Resources.Error_GradationCenter;
            this.Part_Y.ValueValidator = x => this.IsCenterValid(x) ? null : Properties.Resources.Error_GradationCenter;

            this.StopList.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems == null)
                        return;

                    foreach (var item in e.NewItems)
                    {
                        if (item is Gradient.GradientStop stop)
                        {
                            stop.PropertyChanged += this.OnGradientChanged;
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (e.OldItems == null)
                        return;

                    foreach (var item in e.OldItems)
                    {
                        if (item is Gradient.GradientStop stop)
                        {
                            stop.PropertyChanged -= this.OnGradientChanged;
                        }
                    }
                }
            };

            // Assigning through FillColor, not just the field initializer, fills StopList and
            // hooks the two default stops.
            this.FillColor = new LinearGradient(new List<Gradient.GradientStop>()
            {
                new Gradient.GradientStop(0.0f, unchecked((int)0xFF000000)) ,
                new Gradient.GradientStop(1.0f, unchecked((int)0xFFFFFFFF))

            }, 0.0f);

        }

        /// <summary>
        /// The setter stores a copy of the given gradient, refills StopList from that copy, and
        /// loads the angle or centre from it, depending on its type.
        /// </summary>
        public Gradient FillColor
        {
            get { return this.mGradation; }
            set
            {
                this.mGradation = (Gradient)value.Copy();

                this.StopList.Clear();
                this.StopList.AddRange(this.mGradation.StopList);

                if(this.mGradation is LinearGradient linear)
                {
                    this.mAngle = linear.Angle;
                }
                else if(this.mGradation is RadialGradient radial)
                {
                    this.mX = radial.X;
                    this.mY = radial.Y;
                }

                OnPropertyChanged("");
            }
        }

        public bool IsEnableXY { get { return this.IsRadial; } }
        public bool IsEnableAngle { get { return this.IsLinear; } }
        /// <summary>
        /// Setting true converts the gradient to linear, using the current stops and the stored
        /// angle. Setting false, or setting true when it is already linear, does nothing.
        /// </summary>
        public bool IsLinear
        {
            get { return this.FillColor is LinearGradient; }
            set
            {
                if (this.FillColor is LinearGradient)
                    return;
                if (!value)
                    return;

                this.mGradation = new LinearGradient(this.StopList, (float)this.mAngle);
                OnPropertyChanged("");

            }
        }

        public bool IsRadial
        {
            get { return this.FillColor is RadialGradient; }
            set
            {
                if (this.FillColor is RadialGradient)
                    return;

                if (!value)
                    return;

                this.mGradation = new RadialGradient(this.StopList, (float)this.mX, (float)this.mY);
                OnPropertyChanged("");
            }
        }



        /// <summary>
        /// Values outside the open range -360 to 360 are silently dropped. The angle is written
        /// into the gradient only when it is linear, but it is always remembered for a later
        /// switch.
        /// </summary>
        public double Angle
        {
            get { return this.mAngle; }
            set
            {
                if (this.mAngle == value)
                    return;


                if (!IsAngleValid(value))
                    return;

                this.mAngle = value;
                if(this.mGradation is LinearGradient linear)
                {
                    linear.Angle = (float)this.mAngle;
                }

                this.Part_Gradation.InvalidateVisual();

                OnPropertyChanged(nameof(Angle));
            }
        }

        /// <summary>
        /// X and Y accept only 0.0 to 1.0 inclusive and are written into the gradient only when it
        /// is radial.
        /// </summary>
        public double X
        {
            get { return this.mX; }
            set
            {
                if (this.mX == value)
                    return;


                if (!this.IsCenterValid(value))
                    return;

                this.mX = value;
                if(this.mGradation is RadialGradient radial)
                {
                    radial.X = (float)this.mX;
                }

                this.Part_Gradation.InvalidateVisual();

                OnPropertyChanged(nameof(X));
            }
        }

        public double Y
        {
            get { return this.mY; }
            set
            {
                if (this.mY == value)
                    return;


                if (!this.IsCenterValid(value))
                    return;

                this.mY = value;
                if(this.mGradation is RadialGradient radial)
                {
                    radial.Y = (float)this.mY;
                }

                this.Part_Gradation.InvalidateVisual();
                OnPropertyChanged(nameof(Y));
            }
        }

        private bool IsAngleValid(double a)
        {
            return a > -360 && a < 360;
        }
        private bool IsCenterValid(double x)
        {
            return x >= 0.0 && x <= 1.0;
        }


        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnGradientChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateGradation();
        }

        /// <summary>
        /// The stops are copied into the gradient before their positions are corrected. The loop
        /// then forces positions to be non-decreasing and no greater than 1: each stop is raised to
        /// the previous stop's position and lowered to the next stop's position if needed. Example:
        /// positions 0.2, 0.1, 0.5 become 0.1, 0.1, 0.5, because the first stop is pulled down to
        /// its successor.
        /// </summary>
        private void UpdateGradation()
        {
            this.mGradation.CopyGradientStopList(this.StopList);

            float x = 0.0f;
            for (int i = 0; i < this.StopList.Count; ++i)
            {
                var stop = this.StopList[i];

                if (stop.Position < x)
                    stop.Position = x;

                if (stop.Position > 1.0f)
                    stop.Position = 1.0f;

                if (i + 1 < this.StopList.Count && this.StopList[i + 1].Position < stop.Position)
                    stop.Position = this.StopList[i + 1].Position;

                x = stop.Position;
            }

            this.Part_Gradation.InvalidateVisual();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With no stops, a default stop is added. With one stop, a copy of it is added. Otherwise
        /// a stop is inserted after the selected one, at the midpoint position with mixed colours.
        /// </summary>
        private void PlusButton_Click(object sender, RoutedEventArgs e)
        {
            if (StopList.Count == 0)
            {
                StopList.Add(new Gradient.GradientStop(0.0f, unchecked((int)0xFF000000)));
                return;
            }
            if (StopList.Count == 1)
            {
                StopList.Add(StopList[0].Copy());
                return;
            }

            int selectedindex = this.Part_StopList.SelectedIndex;

            // With no selection, or with the last stop selected, the pair used is the last two
            // stops. Example: three stops at 0, 0.5 and 1.0 with nothing selected gives index 1,
            // so a stop at 0.75 is inserted at index 2.
            if (selectedindex < 0)
                selectedindex = StopList.Count - 1;

            if (selectedindex == StopList.Count - 1)
                selectedindex--;


            var stop0 = StopList[selectedindex + 0];
            var stop1 = StopList[selectedindex + 1];


            var stop = new Gradient.GradientStop((stop0.Position + stop1.Position)/2.0f , ColorHelper.MixedColor(stop0.Color, stop1.Color));

            StopList.Insert(selectedindex + 1, stop);
            this.UpdateGradation();

        }
        /// <summary>
        /// At least two stops are always kept. With no selection, the last stop is removed.
        /// </summary>
        private void MinusButton_Click(object sender, RoutedEventArgs e)
        {
            if (StopList.Count <= 2)
                return;

            int selectedindex = this.Part_StopList.SelectedIndex;

            if (selectedindex < 0)
                selectedindex = StopList.Count - 1;

            StopList.RemoveAt(selectedindex);
            this.UpdateGradation();
        }
    }


  
}
