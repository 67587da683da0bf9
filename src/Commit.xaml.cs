/*
 * A dialog for editing multi-line flow-input text. OK copies the text into NewName for the caller
 * to read once the window has closed. The text can also be loaded from, or saved to, a .txt file.
 */
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for Commit.xaml
    /// </summary>
    public partial class Commit : Window
    {
        public string NewName;
        public Commit()
        {
            InitializeComponent();
        }
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            // If the window is closed any other way, NewName stays null, which tells the caller
            // that nothing was committed.
            NewName = txtName.Text;
            Close();
        }
        private void BtnOpen_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog myDialog = new OpenFileDialog
            {
                Title = "Open BPMN-RPA Flow-input file",
                Filter = "BPMN-RPA flow-input files (*.txt)|*.txt"
            };
            var result = myDialog.ShowDialog();
            if (result == true)
            {
                var lines = File.ReadAllLines((myDialog.FileName));
                // ReadAllLines drops the line terminators, and the lines are joined again with
                // "\n", which is the separator BtnSave_OnClick splits on.
                txtName.Text = string.Join("\n", lines);
            }
        }
        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            var myDialog = new SaveFileDialog
            {
                Title = "Save BPMN-RPA Flow-input to file",
                Filter = "BPMN-RPA flow-input files (*.txt)|*.txt"
            };
            var result = myDialog.ShowDialog();
            if (result == true)
            {
                // WriteAllLines ends each line with Environment.NewLine, so a load followed by a
                // save keeps the same lines.
                File.WriteAllLines((myDialog.FileName), txtName.Text.Split('\n'));
            }
        }
    }
}
