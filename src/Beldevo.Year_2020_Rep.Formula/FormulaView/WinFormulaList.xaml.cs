/*
 * Lists formulas on two tabs and returns the one the user chooses to edit. The constructor loads
 * SystemFormula with 1 and SelfFormula with 2 and subscribes one handler to both lists. When
 * either list raises OnEditedItemHandler, the item is stored in EditedItem and the window closes,
 * so callers read EditedItem after it closes.
 */
using System.Windows;
using System.Windows.Controls;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    /// <summary>
    /// WinFormulaList.xaml 的交互逻辑
    /// </summary>
    public partial class WinFormulaList : Window
    {
        public ModelFormulaItem EditedItem
        {
            get;
            set;
        }

        public WinFormulaList()
        {
            InitializeComponent();
            if (!CommentConfig.SystemFormulaCanEdite)
            {
                this.SystemFormula.HideButtons();
            }
            this.SystemFormula.Load(1);
            this.SystemFormula.OnEditedItemHandler += Formula1_OnEditedItemHandler;
            this.SelfFormula.Load(2);
            this.SelfFormula.OnEditedItemHandler += Formula1_OnEditedItemHandler;   
            this.tbFormula.SelectionChanged += tbFormula_SelectionChanged;
        }

        /// <summary>
        /// SelectionChanged is a routed event that also bubbles up from selectors inside the tabs;
        /// comparing against this stored index ignores those events and reloads only on a real tab
        /// switch.
        /// </summary>
        private int CurrentSelect = 0;

        void tbFormula_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentSelect == this.tbFormula.SelectedIndex)
            {
                return;
            }
            this.CurrentSelect = this.tbFormula.SelectedIndex;
            if (this.tbFormula.SelectedIndex == 0)
            {
                SystemFormula.Load(1);
            }
            else
            {
                SelfFormula.Load(2);
            }
        }

        public void ShowIndex(int index)
        {
            this.tbFormula.SelectedIndex = index;
        }

        void Formula1_OnEditedItemHandler(object arg1, ModelFormulaItem arg2)
        {
            this.EditedItem = arg2;
            this.Close();
        }
    }
}
