/*
 * Builds a user guide page whose sections are BBCodeBlock panels that open and close when their
 * heading is clicked. The constructor gives each BBCodeBlock directly inside StackPanelMain a
 * transparent background. Each mouse-down handler toggles one panel through
 * Animation.FloatElement, passing 1 to open it and 0 to close it. The field _currentBbCodeBlock
 * records the panel opened last, so opening another panel first closes that one. Arriving at the
 * page marks the user guide as the current module and the idle screen as the current screen.
 */
using FirstFloor.ModernUI.App.Manager;
using FirstFloor.ModernUI.App.Tools.Control;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using System.Windows.Controls;
using System.Windows.Input;

namespace FirstFloor.ModernUI.App.Pages
{
    public partial class UserGuide : UserControl, IContent
    {
        #region Declarations
        /// <summary>
        /// The panel opened last by a heading click, or null once the open panel has been closed by
        /// its own heading; the handlers read it to close the previous panel before opening a new
        /// one.
        /// </summary>
        BBCodeBlock _currentBbCodeBlock;
        #endregion
        public UserGuide()
        {
            InitializeComponent();
            // Only direct children are scanned, so BBCodeBlocks nested inside other containers
            // keep their background.
            foreach (var block in StackPanelMain.Children)
            {
                // This is an exact type comparison, so a subclass of BBCodeBlock would be skipped.
                if (block.GetType() == typeof(BBCodeBlock))
                {
                    (block as BBCodeBlock).Background = UI.TransparentBackground;
                }
            }
        }
        #region INavigation Implementation
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {
        }
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Sets shared status so other code can tell that the user guide is showing and that
            // the screen is idle.
            UserStatus.CurrentModuleEnum = ModuleEnum.UserGuide;
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.IdleSreen;
        }
        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
        }
        public void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The choice depends on the panel's own Visibility, not on _currentBbCodeBlock: a
        /// collapsed panel is opened, and a panel in any other state is closed.
        /// </summary>
        private void TextBlockOverview_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Overview
            if (BbCodeBlockOverview.Visibility == System.Windows.Visibility.Collapsed)
            {
                // The field is null on the first click or after the open panel was closed, so
                // there is no previous panel to close.
                if (_currentBbCodeBlock != null)
                {
                    Animation.FloatElement(_currentBbCodeBlock, 0);
                }
                // For example, with Readers open, clicking Overview closes Readers, stores
                // Overview, then opens it.
                _currentBbCodeBlock = BbCodeBlockOverview;
                Animation.FloatElement(BbCodeBlockOverview, 1);
            }
            else
            {
                // Cleared so that the next opening does not close this panel a second time.
                _currentBbCodeBlock = null;
                Animation.FloatElement(BbCodeBlockOverview, 0);
            }
            
        }

        /// <summary>
        /// Same toggle as the Overview handler, applied to the Readers panel.
        /// </summary>
        private void TextBlockReaders_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Readers
            if (BbCodeBlockReaders.Visibility == System.Windows.Visibility.Collapsed)
            {
                if (_currentBbCodeBlock != null)
                {
                    Animation.FloatElement(_currentBbCodeBlock, 0);
                }
                _currentBbCodeBlock = BbCodeBlockReaders;
                Animation.FloatElement(BbCodeBlockReaders, 1);
            }
            else
            {
                _currentBbCodeBlock = null;
                Animation.FloatElement(BbCodeBlockReaders, 0);
            }
        }

        /// <summary>
        /// Same toggle as the Overview handler, applied to the Bluetooth reader panel.
        /// </summary>
        private void TextBlockConnectBluetoothreader_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Connect Bluetooth reader
            if (BbCodeBlockConnectBluetoothreader.Visibility == System.Windows.Visibility.Collapsed)
            {
                if (_currentBbCodeBlock != null)
                {
                    Animation.FloatElement(_currentBbCodeBlock, 0);
                }
                _currentBbCodeBlock = BbCodeBlockConnectBluetoothreader;
                Animation.FloatElement(BbCodeBlockConnectBluetoothreader, 1);
            }
            else
            {
                _currentBbCodeBlock = null;
                Animation.FloatElement(BbCodeBlockConnectBluetoothreader, 0);
            }
        }

        /// <summary>
        /// Same toggle as the Overview handler, applied to the info menu panel.
        /// </summary>
        private void TextBlockInfoMenu_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Info Menu
            if (BbCodeBlockInfoMenu.Visibility == System.Windows.Visibility.Collapsed)
            {
                if (_currentBbCodeBlock != null)
                {
                    Animation.FloatElement(_currentBbCodeBlock, 0);
                }
                _currentBbCodeBlock = BbCodeBlockInfoMenu;
                Animation.FloatElement(BbCodeBlockInfoMenu, 1);
            }
            else
            {
                _currentBbCodeBlock = null;
                Animation.FloatElement(BbCodeBlockInfoMenu, 0);
            }
        }

        /// <summary>
        /// Same toggle as the Overview handler, applied to the transaction processing panel.
        /// </summary>
        private void TextBlockProcessingAtransaction_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            //Processing a transaction
            if (BbCodeBlockProcessingAtransaction.Visibility == System.Windows.Visibility.Collapsed)
            {
                if (_currentBbCodeBlock != null)
                {
                    Animation.FloatElement(_currentBbCodeBlock, 0);
                }
                _currentBbCodeBlock = BbCodeBlockProcessingAtransaction;
                Animation.FloatElement(BbCodeBlockProcessingAtransaction, 1);
            }
            else
            {
                _currentBbCodeBlock = null;
                Animation.FloatElement(BbCodeBlockProcessingAtransaction, 0);
            }
        }
    }
}
