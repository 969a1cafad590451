/*
 * Keeps a checkbox list of field names for each of six item categories, shows one category's list
 * at a time, and on save collects the checked names of every category into
 * SelectedDuplicateFields. The constructor builds CategoryFields through CreateFields, which
 * pre-checks the names listed in DefaultSelectedFields. ShowCategory points CurrentFields at the
 * same collection stored in CategoryFields, so checks made on any tab stay on the shared FieldItem
 * objects. Save reads those objects across all categories, while Reset clears only the tab on
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using PSTCompress.Core;
using PSTCompress.ToolDetails;
using System.Windows;

namespace PSTCompress.ViewModels
{
    public class FieldCategoryViewModel : ViewModelBase
    {
        private string _headerText;
        public string HeaderText
        {
            get => _headerText;
            set
            {
                _headerText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }

        private ObservableCollection<FieldItem> _currentFields;
        public ObservableCollection<FieldItem> CurrentFields
        {
            get => _currentFields;
            set
            {
                _currentFields = value;
                OnPropertyChanged(nameof(CurrentFields));
            }
        }

        /// <summary>
        /// Pre-checked names per category. Lookup is an exact, case-sensitive match on both the
        /// category key and the field name, so a name that differs here from the one passed to
        /// CreateFields starts unchecked. Journals uses "Start" where Calendar and Task use "Start
        /// Date". This field initializer runs before the constructor body, so it is filled by the
        /// time CreateFields reads it.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> DefaultSelectedFields =
            new Dictionary<string, HashSet<string>>
            {
                {
                    "Mail", new HashSet<string>
                    {
                        "Subject",
                        "Mail Body"
                    }
                },

                {
                    "Contact", new HashSet<string>
                    {
                        "Full Name",
                        "Email Address",
                        "Mobile Number"
                    }
                },
                {
                    "Calendar", new HashSet<string>
                    {
                        "Subject",
                        "Start Date",
                        "End Date"
                    }
                },
                {
                    "Task", new HashSet<string>
                    {
                        "Subject",
                        "Start Date",
                        "Due Date"
                    }
                },

                {
                    "Notes", new HashSet<string>
                    {
                        "Body"
                    }
                },
                {
                    "Journals", new HashSet<string>
                    {
                        "Subject",
                        "Start"

                    }
                }
            };

        /// <summary>
        /// Assigned only in the constructor. Each value is the live collection the view binds to
        /// when that category is shown.
        /// </summary>
        public Dictionary<string, ObservableCollection<FieldItem>> CategoryFields { get; }

        // store the selected duplicate fields from all tabs
        public Dictionary<string, List<string>> SelectedDuplicateFields { get; private set; }
            = new Dictionary<string, List<string>>();

        public RelayCommand SaveCommand { get; }
        public RelayCommand ResetCommand { get; }

        /// <summary>
        /// CategoryFields must be filled before ShowCategory("Mail") runs, because ShowCategory
        /// looks the key up in it.
        /// </summary>
        public FieldCategoryViewModel()
        {
            CategoryFields = new Dictionary<string, ObservableCollection<FieldItem>>
        {
            { "Mail", CreateFields("Mail",
                    "Subject",
                    "Mail Body",
                    "To",
                    "From",
                    "CC",
                    "BCC",
                    "Attachment",
                    "Sender Name",
                    "Internet Message ID",
                    "Sent Date") },
            { "Contact", CreateFields("Contact",
                    "Full Name",
                    "Email Address",
                    "Mobile Number",
                    "Job Title",
                    "Categories",
                    "Company",
                    "Birthday") },
            { "Calendar", CreateFields("Calendar",
                    "Subject",
                    "Start Date",
                    "End Date",
                    "Attachment",
                    "Categories",
                    "To",
                    "CC",
                    "BCC",
                    "From",
                    "Location") },
            { "Task", CreateFields("Task",
             "Subject",     
             "Start Date",
             "Body",
             "Due Date",   
             "Categories",
             "Companies",
             "Status",
            "Attachment") },
            { "Notes", CreateFields("Notes",
                "Body",
                "Categories",
                "Size",
                "Creation Date") },
            { "Journals", CreateFields("Journals",
                "Subject",
                "Start",
                "Attachment",
                "Company",
                "Body",
                "Categories",
                "Entry Types") }
        };
            ShowCategory("Mail");

            SaveCommand = new RelayCommand(Save);
            ResetCommand = new RelayCommand(Reset);
        }

        /// <summary>
        /// A name that is not a key (the match is case-sensitive) leaves HeaderText and
        /// CurrentFields unchanged. A null name makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public void ShowCategory(string category)
        {
            if (CategoryFields.ContainsKey(category))
            {
                HeaderText = $"Please Select {category} Fields";
                // The stored instance itself is assigned, not a copy, so checkbox changes survive
                // switching tabs and are visible to Save.
                CurrentFields = CategoryFields[category];
            }
        }

        /// <summary>
        /// Keeps the order of the given names. Example: CreateFields("Task", "Subject", "Body")
        /// gives Subject checked and Body unchecked, since the Task defaults are Subject, Start
        /// Date and Due Date.
        /// </summary>
        private ObservableCollection<FieldItem> CreateFields(string category, params string[] fields)
        {
            return new ObservableCollection<FieldItem>(
                fields.Select(x => new FieldItem
                {
                    Name = x,
                    IsSelected = DefaultSelectedFields.ContainsKey(category)
                                && DefaultSelectedFields[category].Contains(x)
                }));
        }

        /// <summary>
        /// Rebuilds the result from scratch, so a category unchecked since the last save drops out.
        /// A category with nothing checked gets no key at all rather than an empty list. Example:
        /// if only Mail has Subject checked, the result is { "Mail": ["Subject"] }.
        /// </summary>
        private void Save(object obj)
        {
            SelectedDuplicateFields.Clear();

            foreach (var category in CategoryFields)
            {
                var selectedFields = category.Value
                    .Where(x => x.IsSelected)
                    .Select(x => x.Name)
                    .ToList();

                if (selectedFields.Any())
                {
                    SelectedDuplicateFields[category.Key] = selectedFields;
                }
            }

            // Show message and wait for user to click OK
            MessageBox.Show(
                "Duplicate fields saved successfully.",
                CToolDetails.ToolName,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Unchecks only the category currently shown; other tabs keep their checks. Defaults are
        /// not restored, and SelectedDuplicateFields keeps its contents until the next Save.
        /// </summary>
        private void Reset(object obj)
        {
            foreach (var item in CurrentFields)
            {
                item.IsSelected = false;
            }
        }
    }
}
