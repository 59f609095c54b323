/*
 * Exposes the program's user settings as typed properties on one shared ApplicationSettingsBase
 * instance. Each property reads and writes the base indexer under its own name. The attributes
 * give every setting user scope and a default written as text, which the settings framework
 * converts to the property's type when no stored value is found. After PortableSettingsProvider
 * has taken over Default and reloaded it, getters return values from settings.config. A Save on
 * Default writes every value back through PortableSettingsProviderBase.SetPropertyValues.
 */
using System.Configuration;

namespace PreCad.Properties
{
    /// <summary>
    /// The program's user settings, written by hand in the form of the Visual Studio settings
    /// designer. App installs PortableSettingsProvider on Default before anything reads it, so the
    /// values are loaded from and saved to settings.config; a setting absent there takes the
    /// DefaultSettingValue given here.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Built once, the first time Settings is touched, so at that point it still uses the
        /// framework's own provider. Values read before ApplyProvider clears that provider and
        /// calls Reload do not come from the file. Synchronized hands back the same instance,
        /// flagged for locked access, which is why the cast back to Settings holds.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every caller shares this one instance, so a value set in one place is seen everywhere
        /// and is written by a single Save. A separately constructed Settings would hold its own
        /// copy of the values, and would not use PortableSettingsProvider unless it too were passed
        /// to ApplyProvider.
        /// </summary>
        public static Settings Default => defaultInstance;

        // Main window (MainWindow: SaveWindowBounds / RecoverWindowBounds). -1 and 0 mean "not saved
        // yet": the checks there then keep the window's own position and size.

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsUpgrade
        {
            // The indexer key is the property name, and the provider stores it as the name
            // attribute of the setting element. Renaming a property therefore reads under a new
            // key: the value saved under the old name is no longer found, and the default applies.
            get => (bool)this[nameof(IsUpgrade)];
            // Assigning changes the value only in memory and marks it dirty; settings.config
            // changes only when Save is called on Default.
            set => this[nameof(IsUpgrade)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowLeft
        {
            // The cast must match the declared type exactly, because the indexer returns the value
            // boxed as a double (-1.0 when nothing is stored). Unboxing it as int or float would
            // throw InvalidCastException.
            get => (double)this[nameof(WindowLeft)];
            // The double is kept in memory as given. On Save the framework turns it into text, and
            // the provider writes that text into the setting's value element.
            set => this[nameof(WindowLeft)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double WindowTop
        {
            get => (double)this[nameof(WindowTop)];
            set => this[nameof(WindowTop)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowWidth
        {
            get => (double)this[nameof(WindowWidth)];
            set => this[nameof(WindowWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double WindowHeight
        {
            get => (double)this[nameof(WindowHeight)];
            set => this[nameof(WindowHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WindowMaximized
        {
            get => (bool)this[nameof(WindowMaximized)];
            set => this[nameof(WindowMaximized)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double MainGridWidth1
        {
            get => (double)this[nameof(MainGridWidth1)];
            set => this[nameof(MainGridWidth1)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("4")]
        public double MainGridWidth2
        {
            get => (double)this[nameof(MainGridWidth2)];
            set => this[nameof(MainGridWidth2)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ToolBars
        {
            // Several toolbar entries share this one string, and this class neither splits nor
            // joins it; the text is passed through exactly as stored.
            get => (string)this[nameof(ToolBars)];
            set => this[nameof(ToolBars)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ResetToolBar
        {
            get => (bool)this[nameof(ResetToolBar)];
            set => this[nameof(ResetToolBar)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ContextMenuToolTabIndex
        {
            // This is a plain int with no range check here, so whatever number settings.config
            // holds is handed to the caller unchanged.
            get => (int)this[nameof(ContextMenuToolTabIndex)];
            set => this[nameof(ContextMenuToolTabIndex)] = value;
        }

        // Tools (ToolManager, OffsetTool). The offset modes are the int values of the OffsetTool*Mode
        // enums.

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string RecentToolNames
        {
            // Like FavoriteToolNames, this is one plain string; any list inside it is built and
            // taken apart outside this class.
            get => (string)this[nameof(RecentToolNames)];
            set => this[nameof(RecentToolNames)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FavoriteToolNames
        {
            get => (string)this[nameof(FavoriteToolNames)];
            set => this[nameof(FavoriteToolNames)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DontAddFavoriteToRecent
        {
            get => (bool)this[nameof(DontAddFavoriteToRecent)];
            set => this[nameof(DontAddFavoriteToRecent)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OffsetToolEllipseMode
        {
            get => (int)this[nameof(OffsetToolEllipseMode)];
            set => this[nameof(OffsetToolEllipseMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int OffsetToolSplineMode
        {
            get => (int)this[nameof(OffsetToolSplineMode)];
            set => this[nameof(OffsetToolSplineMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int OffsetToolBezierMode
        {
            get => (int)this[nameof(OffsetToolBezierMode)];
            set => this[nameof(OffsetToolBezierMode)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.01")]
        public double OffsetToolBezierTolerance
        {
            get => (double)this[nameof(OffsetToolBezierTolerance)];
            set => this[nameof(OffsetToolBezierTolerance)] = value;
        }

        // Text search and replace (TextSearchManager).

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SearchWord
        {
            get => (string)this[nameof(SearchWord)];
            set => this[nameof(SearchWord)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ReplaceWord
        {
            get => (string)this[nameof(ReplaceWord)];
            set => this[nameof(ReplaceWord)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SearchCaseSensitive
        {
            get => (bool)this[nameof(SearchCaseSensitive)];
            set => this[nameof(SearchCaseSensitive)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ReplaceOpen
        {
            get => (bool)this[nameof(ReplaceOpen)];
            set => this[nameof(ReplaceOpen)] = value;
        }

        // New documents and files (CadDocument, FileSettingsControl). The paper size is in
        // millimetres, A4 landscape.

        [UserScopedSetting]
        [DefaultSettingValue("297")]
        public double NewPaperWidth
        {
            get => (double)this[nameof(NewPaperWidth)];
            set => this[nameof(NewPaperWidth)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("210")]
        public double NewPaperHeight
        {
            get => (double)this[nameof(NewPaperHeight)];
            set => this[nameof(NewPaperHeight)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double NewPaperScale
        {
            get => (double)this[nameof(NewPaperScale)];
            set => this[nameof(NewPaperScale)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastOpenedPath
        {
            get => (string)this[nameof(LastOpenedPath)];
            set => this[nameof(LastOpenedPath)] = value;
        }

        // View (ShapeEditorControl, CrossCursor, GridDrawer, DrawingPreviewControl,
        // ViewSettingsControl). The visibilities and GridType are the int values of their enums;
        // BackgroundOpacity is the paper's opacity in percent over the background image.

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool BlackBackgroundON
        {
            get => (bool)this[nameof(BlackBackgroundON)];
            set => this[nameof(BlackBackgroundON)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GridType
        {
            get => (int)this[nameof(GridType)];
            set => this[nameof(GridType)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SheetVisibility
        {
            // The enum value is stored and returned as a bare int. Nothing here checks that it
            // matches a defined member, so any integer written in the file comes back as it is.
            get => (int)this[nameof(SheetVisibility)];
            set => this[nameof(SheetVisibility)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LayerVisibility
        {
            get => (int)this[nameof(LayerVisibility)];
            set => this[nameof(LayerVisibility)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool PreviewDrawingON
        {
            get => (bool)this[nameof(PreviewDrawingON)];
            set => this[nameof(PreviewDrawingON)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UsePlaceholder
        {
            get => (bool)this[nameof(UsePlaceholder)];
            set => this[nameof(UsePlaceholder)] = value;
        }

        /// <summary>
        /// This name, spelling included, is the key in settings.config. Changing it leaves the
        /// saved value unread, and the property returns to its default of False.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FulllScreenCrossCursor
        {
            get => (bool)this[nameof(FulllScreenCrossCursor)];
            set => this[nameof(FulllScreenCrossCursor)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowCoordinateValue
        {
            get => (bool)this[nameof(ShowCoordinateValue)];
            set => this[nameof(ShowCoordinateValue)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public double CoordinateFontScalePercent
        {
            get => (double)this[nameof(CoordinateFontScalePercent)];
            set => this[nameof(CoordinateFontScalePercent)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public int CoordinateFractionDigits
        {
            get => (int)this[nameof(CoordinateFractionDigits)];
            set => this[nameof(CoordinateFractionDigits)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseBackgroundImage
        {
            get => (bool)this[nameof(UseBackgroundImage)];
            set => this[nameof(UseBackgroundImage)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string BackgroundImage
        {
            // Only the text is kept. Nothing here checks that it names a file that exists, and it
            // is read separately from UseBackgroundImage, which decides whether it is used at all.
            get => (string)this[nameof(BackgroundImage)];
            set => this[nameof(BackgroundImage)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int BackgroundArrangement
        {
            get => (int)this[nameof(BackgroundArrangement)];
            set => this[nameof(BackgroundArrangement)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public int BackgroundOpacity
        {
            get => (int)this[nameof(BackgroundOpacity)];
            set => this[nameof(BackgroundOpacity)] = value;
        }

        // Shapes (ShapeSettingsControl, MarkerShape, CircleShape, BezierShape, PathShape, TextStyle,
        // ShapeStyle). Lengths are in millimetres on paper; ConstructionColor is an ARGB int (opaque
        // gray).

        [UserScopedSetting]
        [DefaultSettingValue("0.5")]
        public double MarkerDotRadius
        {
            get => (double)this[nameof(MarkerDotRadius)];
            set => this[nameof(MarkerDotRadius)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MarkerDotSizeConstant
        {
            get => (bool)this[nameof(MarkerDotSizeConstant)];
            set => this[nameof(MarkerDotSizeConstant)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-8355712")]
        public int ConstructionColor
        {
            // The ARGB value is stored as a signed int, so a color whose top alpha bit is set, as
            // in this opaque default, appears as a negative number in the file.
            get => (int)this[nameof(ConstructionColor)];
            set => this[nameof(ConstructionColor)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public float DashedLineScale
        {
            // This is the only float setting. Its value is boxed as float, so code that wants a
            // double must convert the returned float rather than cast the indexer result to
            // double.
            get => (float)this[nameof(DashedLineScale)];
            set => this[nameof(DashedLineScale)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DashedLineVisibleInStillZoomOut
        {
            get => (bool)this[nameof(DashedLineVisibleInStillZoomOut)];
            set => this[nameof(DashedLineVisibleInStillZoomOut)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseSubstituteFont
        {
            get => (bool)this[nameof(UseSubstituteFont)];
            set => this[nameof(UseSubstituteFont)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SubstituteFont
        {
            get => (string)this[nameof(SubstituteFont)];
            set => this[nameof(SubstituteFont)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("32")]
        public int CircleToLineDivMax
        {
            get => (int)this[nameof(CircleToLineDivMax)];
            set => this[nameof(CircleToLineDivMax)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0.01")]
        public double CircleToLineDivError
        {
            get => (double)this[nameof(CircleToLineDivError)];
            set => this[nameof(CircleToLineDivError)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("32")]
        public int SplineToLineDivMax
        {
            get => (int)this[nameof(SplineToLineDivMax)];
            set => this[nameof(SplineToLineDivMax)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisplayBitmapFast
        {
            get => (bool)this[nameof(DisplayBitmapFast)];
            set => this[nameof(DisplayBitmapFast)] = value;
        }

        // Dimensions (DimensionFormat).

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PenTableON
        {
            get => (bool)this[nameof(PenTableON)];
            set => this[nameof(PenTableON)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public double AutoScaleRatio
        {
            get => (double)this[nameof(AutoScaleRatio)];
            set => this[nameof(AutoScaleRatio)] = value;
        }

        // Printing (PrintController, DocumentViewModel). An empty printer name keeps the system
        // default printer.

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PrinterName
        {
            get => (string)this[nameof(PrinterName)];
            set => this[nameof(PrinterName)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PrintBlackAndWhite
        {
            get => (bool)this[nameof(PrintBlackAndWhite)];
            set => this[nameof(PrintBlackAndWhite)] = value;
        }

        // Parts (PartsViewModel).

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PartsGroupPaths
        {
            get => (string)this[nameof(PartsGroupPaths)];
            set => this[nameof(PartsGroupPaths)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SelectedPartsGroupPaths
        {
            // Held as one string, separately from PartsGroupPaths; this class does not keep the
            // two in step, so a selection can name paths the other setting does not hold.
            get => (string)this[nameof(SelectedPartsGroupPaths)];
            set => this[nameof(SelectedPartsGroupPaths)] = value;
        }

        /// <summary>
        /// UserScopedSetting is what lets SetPropertyValues write this value. A setting marked
        /// ApplicationScopedSetting would be skipped there and would always keep its coded default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PartsEnableScale
        {
            get => (bool)this[nameof(PartsEnableScale)];
            set => this[nameof(PartsEnableScale)] = value;
        }
    }
}
