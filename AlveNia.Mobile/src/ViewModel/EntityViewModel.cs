using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.Messaging;

namespace AlveNia.Mobile.ViewModel
{
    /// <summary>
    /// Base for record editors. Tracks new, changed, edit and delete rights and validation errors,
    /// and derives CanSave from them.
    /// </summary>
    public abstract class EntityViewModel : ObservableObject
    {
        // Per-record editor flags
        private bool _hasChanged = false;
        private bool _isNew = false;
        private bool _canEdit;
        private bool _canDelete;
        private bool _canSave;

        // Validation results
        private List<ValidationResult> _errors = new List<ValidationResult>();


        public EntityViewModel()
        {
        }


        /// <summary>
        /// Compute the changes of the child elements and the header. The first value tells whether
        /// the record has changed.
        /// </summary>
        /// <param name="headerOnly"></param>
        /// <returns>Three Boolean values</returns>
        protected abstract (bool, bool, bool) ComputeChanges(bool headerOnly = false);

        /// <summary>
        /// Validate the view.
        /// </summary>
        /// <returns>A collection of validation results</returns>
        protected abstract IEnumerable<ValidationResult> ValidateView();


        /// <summary>
        /// Compute CanSave
        /// </summary>
        /// <returns>Whether the record can be saved</returns>
        protected virtual bool ComputeCanSave()
        {
            // Saving needs some right, something to store and no errors; e.g. a new, error-free
            // record with only CanDelete can be saved.
            return (CanEdit || CanDelete) && (HasChanged || IsNew) && !HasErrors;
        }


        /// <summary>
        /// This indicates whether a given property belongs to the editor flags or is related to the data
        /// being entered and validated.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns>True if a property belongs to an editor flag</returns>
        protected virtual bool IsEditorFlagProperty(string propertyName)
        {
            // Lets derived editors tell flag notices apart from notices about entered data.
            return (propertyName == nameof(HasChanged) ||
                           propertyName == nameof(IsNew) ||
                           propertyName == nameof(HasErrors) ||
                           propertyName == nameof(CanEdit) ||
                           propertyName == nameof(CanDelete) ||
                           propertyName == nameof(CanSave));
        }


        public bool HasChanged
        {
            get => _hasChanged;

            set
            {
                if (_hasChanged != value)
                {
                    OnPropertyChanging(nameof(HasChanged));
                    _hasChanged = value;
                    OnPropertyChanged(nameof(HasChanged));
                    // CanSave is only ever derived, here and in the other flag setters.
                    CanSave = ComputeCanSave();
                }
            }
        }

        /// <summary>
        /// Lets Validate skip rerunning ValidateView when nothing changed since its last run.
        /// </summary>
        public bool HasChangedSinceLastValidation { get; private set; } = false;

        public bool IsNew
        {
            get => _isNew;
            protected set
            {
                if (_isNew != value)
                {
                    OnPropertyChanging(nameof(IsNew));
                    _isNew = value;
                    // A new record always counts as changed and due for validation; clearing IsNew
                    // leaves both flags set.
                    HasChanged |= value;
                    HasChangedSinceLastValidation |= value;
                    OnPropertyChanged(nameof(IsNew));
                    CanSave = ComputeCanSave();
                }
            }
        }

        public bool HasErrors => _errors.Count > 0;

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            protected set
            {
                if (_canEdit != value)
                {
                    OnPropertyChanging(nameof(CanEdit));
                    _canEdit = value;
                    OnPropertyChanged(nameof(CanEdit));
                    CanSave = ComputeCanSave();
                }
            }
        }
        public bool CanDelete
        {
            get
            {
                return _canDelete;
            }
            protected set
            {
                if (_canDelete != value)
                {
                    OnPropertyChanging(nameof(CanDelete));
                    _canDelete = value;
                    OnPropertyChanged(nameof(CanDelete));
                    CanSave = ComputeCanSave();
                }
            }
        }

        public bool CanSave
        {
            get
            {
                return _canSave;
            }
            private set
            {
                if (_canSave != value)
                {
                    OnPropertyChanging(nameof(CanSave));
                    _canSave = value;
                    OnPropertyChanged(nameof(CanSave));
                }
            }
        }


        /// <summary>
        /// Set the changed flags, then validate the view.
        /// </summary>
        /// <param name="doValidate">Should the model be validated after the changed flag is resolved</param>
        /// <param name="recomputeChanges">Whether the has changes flag should be computed based on the current content, rather than assumed to be changed</param>
        public void OnChanged(bool doValidate = true, bool recomputeChanges = false)
        {
            HasChangedSinceLastValidation = true;
            // Only the first value of ComputeChanges decides HasChanged.
            HasChanged = recomputeChanges ? ComputeChanges().Item1 : true;
            if (doValidate)
            {
                Validate();
            }
        }


        public bool Validate()
        {
            // Otherwise the previous result is returned without calling ValidateView.
            if (HasChangedSinceLastValidation)
            {
                _errors = ValidateView().ToList();
                // HasErrors is computed from _errors, so its notice must be raised by hand.
                OnPropertyChanged(nameof(HasErrors));
                CanSave = ComputeCanSave();
                HasChangedSinceLastValidation = false;
            }
            return !HasErrors;
        }


        public void ResetFlags(bool canEdit = true, bool canDelete = true)
        {
            // IsNew goes first because clearing it does not clear the changed flag.
            IsNew = false;
            HasChanged = false;
            CanEdit = canEdit;
            CanDelete = canDelete;
            // The errors found before the reset keep counting until OnChanged is called.
            HasChangedSinceLastValidation = false;
            CanSave = ComputeCanSave();
        }
    }
}
