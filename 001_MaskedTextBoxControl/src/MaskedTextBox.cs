/*
 * Keeps a WPF TextBox's text in a fixed layout of one character per mask slot. Setting InputMask
 * turns each mask character into a slot: a placeholder with validation flags, or a literal. Every
 * Text assignment is coerced so that blanks show as '_' and literals stay in place. Typed and
 * pasted characters pass through OnPreviewTextInput and ValidateInputChar to the per-flag checks
 * in ValidateCharInternal, and then overwrite a single slot while the caret skips literals. Some
 * checks rewrite the whole Text themselves and set the shared InternallyModified flag, so the
 * caller skips its own write; the flag is cleared after each input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaskedTextBox.Control
{
    /// <summary>
    /// This control represents a MaskedTextBox. Users can customize the mask in XAML.
    /// </summary>
    public class MaskedTextBox : System.Windows.Controls.TextBox
    {
        #region Enumeration

        /// <summary>
        /// Each value is a separate bit, so one slot could hold several kinds. ValidateInputChar
        /// accepts a character if any one set bit accepts it, but IsPlaceholderChar gives each slot
        /// a single value.
        /// </summary>
        [Flags]
        protected enum InputMaskValidationFlags
        {
            /// <summary>
            /// A slot with no flags accepts any character in ValidateInputChar. Literal slots also
            /// hold this value, because their constructor leaves the flags at the default of zero.
            /// </summary>
            None = 0x00,

            /// <summary>
            /// Given to every mask digit '0'-'9'. Those same mask digits, read in order, also form
            /// the upper bound that the integer check compares against.
            /// </summary>
            AllowInteger = 0x01,

            /// <summary>
            /// Given to 'D' or 'd'. The slot accepts one digit, or a '.' while the text has no '.'
            /// yet.
            /// </summary>
            AllowDecimal = 0x02,

            /// <summary>
            /// Given to 'A' or 'a'. The slot accepts anything char.IsLetter accepts, including
            /// non-Latin letters.
            /// </summary>
            AllowAlphabet = 0x04,

            /// <summary>
            /// Given to 'W' or 'w'. The slot accepts letters and anything char.IsNumber accepts.
            /// </summary>
            AllowAlphanumeric = 0x08,

            /// <summary>
            /// Given to 'T' or 't'. The check reads first digits at positions 0, 3 and 6, so it
            /// expects an hh:mm or hh:mm:ss layout with one literal between parts.
            /// </summary>
            AllowTime = 0x10,

            /// <summary>
            /// Given to 'G' or 'g'. The check reads fixed positions for day (0-1), month (3-4) and
            /// two-digit year (6-7), so it expects a dd/MM/yy layout.
            /// </summary>
            AllowDate = 0x20,

            /// <summary>
            /// Given to 'K' or 'k'. The check expects the 18-character layout "dd/MM/yy, hh:mm:ss",
            /// with the time digits at 10-11, 13-14 and 16-17.
            /// </summary>
            AllowDateTime = 0x40,

            /// <summary>
            /// Given to 'X' or 'x'. The slot accepts 0-9 and A-F in either case, and the whole
            /// value must stay between MinimumValue and MaximumHexadecimalValue.
            /// </summary>
            AllowHexadecimal = 0x80
        }

        #endregion //Enumeration

        #region Inner Classes

        /// <summary>
        /// One slot of the mask. It is a literal when it holds a non-'\0' character, and a
        /// placeholder with validation flags otherwise.
        /// </summary>
        private class InputMaskChar
        {
            #region Ctor

            /// <summary>
            /// Initializes a new InputMaskChar with a MaskedTextBox.InputMaskValidationFlags.
            /// </summary>
            public InputMaskChar(InputMaskValidationFlags validationFlags)
            {
                // Placeholder slots store '\0' as their literal. IsLiteral tests for exactly that
                // value.
                this._validationFlags = validationFlags;
                this._literal = '\0';
            }

            /// <summary>
            /// Initializes a new InputMaskChar with a literal character.
            /// </summary>
            public InputMaskChar(Char literal)
            {
                // Only the literal is set, so the flags keep their default of None.
                this._literal = literal;
            }

            #endregion //Ctor

            #region Private Data

            private MaskedTextBox.InputMaskValidationFlags _validationFlags;
            private Char _literal;

            #endregion //Private Data

            #region Public Interface

            /// <summary>
            /// Gets or sets the validation flags.
            /// </summary>
            public MaskedTextBox.InputMaskValidationFlags ValidationFlags
            {
                get { return this._validationFlags; }
                set { this._validationFlags = value; }
            }

            /// <summary>
            /// Gets or sets the literal character.
            /// </summary>
            public Char Literal
            {
                get { return this._literal; }
                set { this._literal = value; }
            }

            /// <summary>
            /// Determines whether the character is literal.
            /// </summary>
            public bool IsLiteral()
            {
                // The '\0' sentinel is the only thing that tells the two kinds of slot apart.
                return this._literal != '\0';
            }

            /// <summary>
            /// Gets the default character for display.
            /// </summary>
            public Char GetDefaultChar()
            {
                // Placeholders show '_'. GetDefaultText builds the blank display from this, and
                // the validators treat '_' in Text as an unfilled slot. Example: mask "99:99"
                // gives "__:__".
                if (!this.IsLiteral())
                {
                    return '_';
                }
                else
                {
                    return this.Literal;
                }
            }

            #endregion //Public Interface
        }

        #endregion //Inner Classes

        #region Dependency Properties

        /// <summary>
        /// Registered in the static constructor with InputMask_Changed as its change callback.
        /// Every change therefore rebuilds the slot list and re-coerces Text.
        /// </summary>
        public static readonly DependencyProperty InputMaskProperty;
        /// <summary>
        /// Registered with no metadata, so it is null until set, and the getter then reports "0".
        /// The integer check reads it as decimal and the hexadecimal check reads it as base 16.
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty;
        /// <summary>
        /// Registered with no metadata. Null means the hexadecimal check has no upper bound.
        /// </summary>
        public static readonly DependencyProperty MaximumHexadecimalValueProperty;

        #endregion //Dependency Properties

        #region Constructors

        /// <summary>
        /// Overrides Text's metadata so every Text assignment, including the ones this class makes,
        /// passes through Text_CoerceValue before it is stored.
        /// </summary>
        static MaskedTextBox()
        {
            // Overriden dependency properies
            MaskedTextBox.TextProperty.OverrideMetadata(
                                            typeof(MaskedTextBox),
                                            new FrameworkPropertyMetadata(
                                                null, Text_CoerceValue
                                            )
                                        );

            // New dependency properties
            InputMaskProperty = DependencyProperty.Register(
                                "InputMask",
                                typeof(String),
                                typeof(MaskedTextBox),
                                new PropertyMetadata(String.Empty, InputMask_Changed)
                                );
            // No default value and no callback. Changing it does not re-check text already
            // entered.
            MinimumValueProperty = DependencyProperty.Register(
                                "MinimumValue",
                                typeof(string),
                                typeof(MaskedTextBox)
                                );
            // No default value and no callback. It is only read during a hexadecimal check.
            MaximumHexadecimalValueProperty = DependencyProperty.Register(
                                "MaximumHexadecimalValue",
                                typeof(string),
                                typeof(MaskedTextBox)
                                );
        }

        /// <summary>
        /// MaskedTextBox default constructor.
        /// </summary>
        public MaskedTextBox()
            : base()
        {
            // The slot list starts empty. Until InputMask is set, the key and text handlers return
            // early and coercion passes text through unchanged.
            this._maskChars = new List<InputMaskChar>();
            // Redirects clipboard pastes into MaskedTextBox_Paste, which replays the text one
            // character at a time as if typed.
            DataObject.AddPastingHandler(this, MaskedTextBox_Paste);
        }

        #endregion //Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the input mask.
        /// </summary>
        public string InputMask
        {
            get { return GetValue(InputMaskProperty) as String; }
            set { SetValue(InputMaskProperty, value); }
        }

        /// <summary>
        /// The minimum value of input mask
        /// </summary>
        public string MinimumValue
        {
            // A null value is reported as "0", so the integer and hex checks can parse it without
            // a null check.
            get
            {
                if (GetValue(MinimumValueProperty) != null)
                {
                    return GetValue(MinimumValueProperty) as string;
                }
                else
                {
                    return "0";
                }
            }
            set { this.SetValue(MinimumValueProperty, value); }
        }
        /// <summary>
        /// Only available for 'X' mask
        /// Maximum hexadecimal value that the Input Mask could have
        /// </summary>
        public string MaximumHexadecimalValue
        {
            get { return GetValue(MaximumHexadecimalValueProperty) as string; }
            set { this.SetValue(MaximumHexadecimalValueProperty, value); }
        }

        #endregion //Public Properties

        #region Public Methods

        /// <summary>
        /// Checks if a text is valid based on the input mask used. 
        /// </summary>
        /// <returns> True if the specific input string was valid based on the mask. </returns>
        public bool IsTextValid()
        {
            // False for empty text, text longer than the mask, or a slot still blank. The
            // characters themselves are not checked.
            string displayText = String.Empty;
            // displayText is padded to the full slot count, so indexing it by slot index stays in
            // range. Example: mask "99" with text "1" gives "1_", and slot 1 still shows '_', so
            // the result is false. With no mask, the result is true.
            return this.ValidateTextInternal(this.Text, out displayText)
                && !this._maskChars.Where((maskChar, index) => !maskChar.IsLiteral() && displayText[index] == maskChar.GetDefaultChar()).Any();
        }

        #endregion //Public Methods

        #region Overriden Methods

        /// <summary>
        /// Only defers to the base class.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Syncs the private caret copy to where the click put it. If that lands on a literal, the
        /// caret moves to the next placeholder.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // MoveForward and MoveBack start from _caretIndex, not CaretIndex, so it has to be
            // refreshed after a click.
            this._caretIndex = this.CaretIndex;
            // With the caret at the very end, or with no mask, the index is out of range. The
            // exception is swallowed and the caret stays put.
            try
            {
                if (this._maskChars[this.CaretIndex].IsLiteral())
                {
                    this.MoveForward();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Blocks the keys that would change the text length, and turns Left, Right and Space into
        /// moves between placeholders.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Without a mask, keys behave as in a plain TextBox.
            if (this._maskChars.Count == 0)
                return;
            // Delete and Backspace are swallowed, so Text always keeps one character per slot.
            // Characters can only be overwritten by typing or by replacing a selection.
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Back)
            {
                e.Handled = true;
                return;
            }
            // Moves back from _caretIndex to the previous placeholder, skipping literals.
            if (e.Key == Key.Left)
            {
                this.MoveBack();
                e.Handled = true;
                return;
            }
            // Space moves the caret like Right instead of being passed on. Other keys such as Home
            // or End reach the base class and do not update _caretIndex.
            if ((e.Key == Key.Right) || (e.Key == Key.Space))
            {
                this.MoveForward();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each character, typed or pasted, is validated for the slot under the caret. When
        /// accepted, it overwrites that slot and the caret moves to the next placeholder.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (this._maskChars.Count == 0)
                return;

            // Typing over a selection starts at the selection's first character, and both caret
            // copies are aligned to it.
            this._caretIndex = this.CaretIndex = this.SelectionStart;

            // At the end there is no slot left to overwrite, so the input is dropped.
            if (this._caretIndex == this._maskChars.Count)
            {
                e.Handled = true;
                return;
            }

            // Char.Parse throws unless e.Text is exactly one character. The check may already
            // rewrite Text, move the caret and set InternallyModified.
            if (ValidateInputChar(Char.Parse(e.Text), this._maskChars[this._caretIndex].ValidationFlags, this.CaretIndex))
            {
                // The selection is first reset to the blank display, so every slot outside the
                // written one returns to '_' or its literal.
                if (this.SelectionLength > 0)
                {
                    this.DeleteSelectedText();
                }
                // Overwrites one character in place, so the length never changes. This is skipped
                // when the check already wrote the final text.
                char[] text = this.Text.ToCharArray();
                if (!InternallyModified)
                {
                    text[this._caretIndex] = Char.Parse(e.Text);
                }
                // The assignment goes through Text_CoerceValue, which keeps the layout intact.
                this.Text = new String(text);
                // After a normal write, the caret moves to the next placeholder. After a rewrite
                // by the check, the caret is restored to _caretIndex, which the check may have
                // advanced.
                if (!InternallyModified)
                {
                    this.MoveForward();
                }
                else
                {
                    this.CaretIndex = this._caretIndex;
                }
            }
            // Cleared on every input, accepted or not, so a rewrite by one check cannot carry over
            // to the next keystroke.
            InternallyModified = false;
            // Always marked handled, so the base TextBox never inserts characters itself. Rejected
            // characters therefore vanish.
            e.Handled = true;
        }

        #endregion //Overriden Methods

        #region Protected 

        /// <summary>
        /// A slot with no flags accepts anything. Otherwise each enum value is tried in ascending
        /// bit order, None skipped by the mask test, and the first check that passes decides. Each
        /// check may have side effects on Text, so the order matters.
        /// </summary>
        protected virtual bool ValidateInputChar(char input, InputMaskValidationFlags validationFlags, int position)
        {
            bool isValid = (validationFlags == InputMaskValidationFlags.None);
            if (!isValid)
            {
                foreach (Enum flag in Enum.GetValues(typeof(InputMaskValidationFlags)))
                {
                    InputMaskValidationFlags type = (InputMaskValidationFlags)flag;

                    if (((type & validationFlags) != 0) && ValidateCharInternal(input, type, position))
                    {
                        isValid = true;
                        break;
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Overlays the given text on the blank display from the left. Example: mask "99:99" with
        /// text "12" gives "12:__" and true. Characters are not checked, so "1234" gives "1234_"
        /// and overwrites the literal.
        /// </summary>
        protected virtual bool ValidateTextInternal(string text, out string displayText)
        {
            bool isValid = false;
            // The blank display is built before the empty-mask test. With no slots it is an empty
            // string.
            StringBuilder safeText = new StringBuilder(this.GetDefaultText());

            // With no mask, any text is valid as it stands.
            if (this._maskChars.Count == 0)
            {
                displayText = text;
                return true;
            }

            // Check if partial data was supplied
            isValid = !(string.IsNullOrEmpty(text) || text.Length > this._maskChars.Count);

            if (isValid)
            {
                // text is no longer than the slot count here, so every index exists in safeText.
                for (int index = 0; index < text.Length; ++index)
                {
                    safeText[index] = text[index];
                }
            }

            // When the text was empty or too long, displayText is the plain blank display.
            displayText = safeText.ToString();
            return isValid;
        }

        /// <summary>
        /// Replaces the selected range with the blank characters at the same positions, keeping
        /// length and literals. Example: "12:34" with 3 characters selected from index 1 becomes
        /// "1_:_4". Text must be as long as the mask.
        /// </summary>
        protected virtual void DeleteSelectedText()
        {
            StringBuilder text = new StringBuilder(this.Text);
            string defaultText = this.GetDefaultText();
            int start = this.SelectionStart;
            int length = this.SelectionLength;

            text.Remove(start, length);
            text.Insert(start, defaultText.Substring(start, length));

            this.Text = text.ToString();
            // The caret and its copy are both placed at the start of the cleared range, where
            // OnPreviewTextInput will write next.
            this.CaretIndex = this._caretIndex = start;
        }

        /// <summary>
        /// Maps one mask character to its validation flag. Digits map to the integer flag, the
        /// letters D, A, W, T, G, K and X map case-insensitively, and any other character is a
        /// literal. Example: "99/99" gives integer, integer, literal '/', integer, integer.
        /// </summary>
        protected virtual bool IsPlaceholderChar(char character, out InputMaskValidationFlags validationFlags)
        {
            validationFlags = InputMaskValidationFlags.None;

            // A digit matches none of the letter cases below, so the integer flag set here is
            // kept.
            if (Char.IsDigit(character))
            {
                validationFlags = InputMaskValidationFlags.AllowInteger;
            }

            switch (character.ToString().ToUpper())
            {
                case "D":
                    validationFlags = InputMaskValidationFlags.AllowDecimal;
                    break;

                case "A":
                    validationFlags = InputMaskValidationFlags.AllowAlphabet;
                    break;

                case "W":
                    validationFlags = InputMaskValidationFlags.AllowAlphanumeric;
                    break;

                case "T":
                    validationFlags = InputMaskValidationFlags.AllowTime;
                    break;

                case "G":
                    validationFlags = InputMaskValidationFlags.AllowDate;
                    break;

                case "K":
                    validationFlags = InputMaskValidationFlags.AllowDateTime;
                    break;
                case "X":
                    validationFlags = InputMaskValidationFlags.AllowHexadecimal;
                    break;
            }

            // True means placeholder. UpdateInputMask stores a literal slot for anything else.
            return (validationFlags != InputMaskValidationFlags.None);
        }

        #endregion //Protected

        #region Private Methods

        /// <summary>
        /// Every Text assignment ends here. With a mask, the stored text always has exactly one
        /// character per slot: empty or null input becomes the blank display, and other input is
        /// overlaid.
        /// </summary>
        private static object Text_CoerceValue(DependencyObject obj, object value)
        {
            MaskedTextBox maskedTextBox = (MaskedTextBox)obj;

            // Clearing the text shows the blank mask rather than an empty box. With no mask, the
            // blank display is itself empty.
            if (value == null || value.Equals(string.Empty))
            {
                value = maskedTextBox.GetDefaultText();
            }
            else if (value.ToString().Length > 0)
            {
                // The validity result is ignored. Text longer than the mask is therefore replaced
                // by the blank display, while shorter text is padded.
                string displayText;
                maskedTextBox.ValidateTextInternal(value.ToString(), out displayText);
                value = displayText;
            }

            return value;
        }

        /// <summary>
        /// Rebuilds the slots whenever InputMask changes.
        /// </summary>
        private static void InputMask_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            (obj as MaskedTextBox).UpdateInputMask();
        }

        /// <summary>
        /// Feeds each pasted character to OnPreviewTextInput, starting at the current selection.
        /// Each accepted character moves the caret on. CancelCommand then stops the default paste,
        /// and non-text data is simply discarded.
        /// </summary>
        private void MaskedTextBox_Paste(object sender, DataObjectPastingEventArgs e)
        {
            var isText = e.DataObject.GetDataPresent(typeof(string));
            if (isText)
            {
                string text = e.DataObject.GetData(typeof(string)).ToString();
                for (int i = 0; i < text.Length; i++)
                {
                    // Only the composition text is read by OnPreviewTextInput, so the manager and
                    // source are left null.
                    TextCompositionEventArgs textInputEvent = new TextCompositionEventArgs(null, new TextComposition(null, null, text[i].ToString()));
                    textInputEvent.RoutedEvent = UIElement.TextInputEvent;
                    this.OnPreviewTextInput(textInputEvent);
                }
            }
            e.CancelCommand();
        }

        /// <summary>
        /// Clears the slots first, so the empty-text assignment is coerced against no mask and
        /// stays empty. It then rebuilds one slot per mask character and restores the earlier text
        /// when it fits, or else shows the blank mask.
        /// </summary>
        private void UpdateInputMask()
        {
            // The old text is kept before the slots are cleared. It includes the old literals and
            // '_' characters, which are overlaid as they are.
            string text = Text;
            this._maskChars.Clear();
            this.Text = string.Empty;

            string inputMask = this.InputMask;
            // An empty mask leaves no slots, so the control then behaves like a plain TextBox.
            if (string.IsNullOrEmpty(inputMask))
            {
                return;
            }


            InputMaskValidationFlags flag = InputMaskValidationFlags.None;
            for (int index = 0; index < inputMask.Length; index++)
            {
                if (this.IsPlaceholderChar(inputMask[index], out flag))
                {
                    this._maskChars.Add(new InputMaskChar(flag));
                    continue;
                }
                this._maskChars.Add(new InputMaskChar(inputMask[index]));
            }

            string displayText;
            // Old text longer than the new mask fails the overlay check and is dropped in favour
            // of the blank display.
            if ((text.Length > 0) && ValidateTextInternal(text, out displayText))
            {
                this.Text = displayText;
                return;
            }
            this.Text = this.GetDefaultText();
        }




        /// <summary>
        /// Runs the check for one flag on a character typed at position. Several cases rewrite Text
        /// themselves, clamping to a limit or correcting a date or time, and set InternallyModified
        /// so the caller does not write again.
        /// </summary>
        private bool ValidateCharInternal(char input, InputMaskValidationFlags validationType, int position)
        {
            bool isValid = false;

            switch (validationType)
            {
                // A digit is accepted while some way of filling the remaining blanks can still
                // give a value between MinimumValue and the bound formed by the mask's own digits.
                case InputMaskValidationFlags.AllowInteger:
                    if (char.IsDigit(input))
                    {
                        long smallestCompletion = 0;
                        long largestCompletion = 0;
                        long valueInputMask = 0;

                        // Builds two bounds from the digit slots in order, skipping literals.
                        // smallestCompletion reads blanks as 0 and largestCompletion reads them as
                        // 9. Example: typing '1' at 0 over "__" gives smallestCompletion 10 and
                        // largestCompletion 19.
                        for (int currentPosition = 0; currentPosition < this.Text.Length; currentPosition++)
                        {
                            if (currentPosition == position)
                            {
                                smallestCompletion = smallestCompletion * 10 + int.Parse(input.ToString());
                                largestCompletion = largestCompletion * 10 + int.Parse(input.ToString());
                            }
                            else
                                if (char.IsDigit(this.Text[currentPosition]))
                                {
                                    smallestCompletion = smallestCompletion * 10 + int.Parse(Text[currentPosition].ToString());
                                    largestCompletion = largestCompletion * 10 + int.Parse(Text[currentPosition].ToString());
                                }
                                else
                                    if (this.Text[currentPosition] == '_')
                                    {
                                        smallestCompletion *= 10;
                                        largestCompletion = largestCompletion * 10 + 9;
                                    }
                        }

                        // The mask digits, read in order with literals skipped, form the upper
                        // bound. Example: mask "50" gives 50, and "59:59" gives 5959.
                        for (int i = 0; i < this.InputMask.Length; i++)
                        {
                            if (char.IsDigit(this.InputMask[i]))
                            {
                                valueInputMask = valueInputMask * 10 + int.Parse(InputMask[i].ToString());
                            }
                        }
                        // Example: mask "50" over "__" with '3' at 0 gives 30 and 39, which is
                        // accepted when MinimumValue is at most 39.
                        if (smallestCompletion <= valueInputMask &&
                            long.Parse(this.MinimumValue) <= largestCompletion)
                        {
                            isValid = true;
                        }
                        else
                        {
                            // Example: mask "50" over "__" with '6' at 0 gives a smallest
                            // completion of 60, so the whole text becomes the mask string "50",
                            // the maximum with its literals.
                            if (smallestCompletion > valueInputMask)
                            {
                                InternallyModified = true;
                                this.Text = this.InputMask;
                            }
                            else
                                if (long.Parse(this.MinimumValue) > largestCompletion)
                                {
                                    int index = 0;
                                    char[] text = this.Text.ToCharArray();
                                    string format = "";

                                    // Builds a format with one "0" per digit or blank character.
                                    // Example: "__" gives "00", so minimum 5 prints as "05".
                                    for (int i = 0; i < this.Text.Length; i++)
                                    {
                                        if (text[i] == '_' || char.IsDigit(text[i]))
                                        {
                                            format += "0";
                                        }
                                    }

                                    for (int i = 0; i < this.Text.Length; i++)
                                    {
                                        if (text[i] == '_' || char.IsDigit(text[i]))
                                        {
                                            // Example: minimum "50" over "__" with '2' at 0 gives
                                            // a largest completion of 29, which is too small, so
                                            // the text becomes "50".
                                            text[i] = long.Parse(MinimumValue).ToString(format)[index++];
                                        }
                                    }
                                    InternallyModified = true;
                                    this.Text = new String(text);
                                }
                            // The typed digit is reported as rejected, so only this rewrite and
                            // the caret move take effect.
                            this.MoveForward();
                        }
                    }
                    break;

                case InputMaskValidationFlags.AllowDecimal:
                    // A '.' already in Text, including a '.' literal from the mask, blocks another
                    // one.
                    if (validationType == InputMaskValidationFlags.AllowDecimal && input == '.' && !this.Text.Contains('.'))
                    {
                        isValid = true;
                    }
                    else
                    {
                        int result;
                        // Parsing a single character succeeds only for a digit, so this is the
                        // digit test.
                        isValid = int.TryParse(input.ToString(), out result);
                    }
                    break;

                case InputMaskValidationFlags.AllowAlphabet:
                    isValid = char.IsLetter(input);
                    break;

                case InputMaskValidationFlags.AllowAlphanumeric:
                    isValid = char.IsLetter(input) || char.IsNumber(input);
                    break;

                case InputMaskValidationFlags.AllowHexadecimal:
                    // Uppercasing lets 'a'-'f' pass and stores the digit in upper case.
                    input = char.ToUpper(input);

                    if (char.IsDigit(input) || ((char.IsLetter(input)) && input >= 'A' && input <= 'F'))
                    {
                        long smallestCompletion = 0;
                        long largestCompletion = 0;
                        // MinimumValue is read as hexadecimal here and falls back to "0" when
                        // unset. An unset maximum sets no limit. Both values must be valid
                        // base-16 strings.
                        long minimumHexValue = Convert.ToInt64(this.MinimumValue, 16);
                        long maximumHexadecimalValue = (this.MaximumHexadecimalValue == null) ? long.MaxValue : Convert.ToInt64(this.MaximumHexadecimalValue, 16);

                        // Same two bounds as the integer case, in base 16, skipping literals.
                        // Blanks read as 0 for smallestCompletion and as F for largestCompletion.
                        // Example: typing 'A' at 0 over "__" gives 0xA0 and 0xAF.
                        for (int currentPosition = 0; currentPosition < this.Text.Length; currentPosition++)
                        {
                            if (currentPosition == position)
                            {
                                smallestCompletion = smallestCompletion * 16 + Convert.ToInt64(input.ToString(), 16);
                                largestCompletion = largestCompletion * 16 + Convert.ToInt64(input.ToString(), 16);
                            }
                            else
                                if (!this._maskChars[currentPosition].IsLiteral() && char.IsLetterOrDigit(Text[currentPosition]))
                                {
                                    smallestCompletion = smallestCompletion * 16 + Convert.ToInt64(Text[currentPosition].ToString(), 16);
                                    largestCompletion = largestCompletion * 16 + Convert.ToInt64(Text[currentPosition].ToString(), 16);
                                }
                                else
                                    if (this.Text[currentPosition] == '_')
                                    {
                                        smallestCompletion *= 16;
                                        largestCompletion = largestCompletion * 16 + 15;
                                    }
                        }

                        // As in the integer case, accepts while the smallest completion does not
                        // pass the maximum and the largest can still reach the minimum.
                        if (smallestCompletion <= maximumHexadecimalValue && largestCompletion >= minimumHexValue)
                        {
                            // The digit is spliced in here and the caret is advanced. isValid
                            // stays false, so the caller does not write the character a second
                            // time.
                            this.Text = this.Text.Substring(0, position) + input.ToString() + this.Text.Substring(position + 1);
                            this.MoveForward();
                        }
                        else
                        {
                            // The bound that was passed is zero-padded to the slot count and
                            // written into the slots from the left, literals kept. Example:
                            // minimum 1F over "__:__" gives "00:1F".
                            int slotCount = this._maskChars.Count(maskChar => !maskChar.IsLiteral());
                            string boundText = ((smallestCompletion > maximumHexadecimalValue) ? maximumHexadecimalValue : minimumHexValue).ToString("X" + slotCount.ToString());
                            int index = 0;
                            char[] toChange = this.Text.ToCharArray();

                            for (int j = 0; j < this.Text.Length; j++)
                            {
                                if (!this._maskChars[j].IsLiteral())
                                {
                                    toChange[j] = boundText[index++];
                                }
                            }
                            // The clamped text replaces the typed digit, and the caret moves to
                            // the next placeholder.
                            InternallyModified = true;
                            this.Text = new String(toChange);
                            this.MoveForward();
                        }
                    }

                    break;

                case InputMaskValidationFlags.AllowDate:
                    // Works on fixed positions dd/MM/yy. The day and month are clamped by
                    // rewriting digits, and the result is then checked for being a real date.
                    if (char.IsDigit(input))
                    {
                        bool changed = false;
                        int year, month, day;

                        string text = this.Text;

                        // A fully blank date is treated as 01/01/00, and those values end up in
                        // the rewritten text.
                        if (text == "__/__/__")
                        {
                            text = "01/01/00";
                        }

                        char[] textToArray = text.ToCharArray();

                        // text gets the typed digit at position, and blanks are then read as '0'
                        // so that every field parses.
                        if (position > 0)
                        {
                            text = text.Substring(0, position) + input.ToString() + text.Substring(position + 1);
                        }
                        else
                        {
                            text = input.ToString() + text.Substring(position + 1);
                        }

                        text = text.Replace('_', '0');

                        // Example: "__/05/24" with '0' at 0 reads "00/05/24", so the second day
                        // digit becomes '1'. A second digit that would make 00 is rejected.
                        if ((text[0] == '0' && text[1] == '0') || (text[3] == '0' && text[4] == '0'))
                        {
                            if (position == 0 || position == 3)
                            {
                                textToArray[position + 1] = '1';
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // The fields are read from the spliced text. Year is two digits and is
                        // taken later as 2000 plus that value.
                        day = int.Parse(text.Substring(0, 2));
                        month = int.Parse(text.Substring(3, 2));
                        year = int.Parse(text.Substring(6, 2));

                        // The typed digit goes into the array that becomes the new Text.
                        if (position < 9)
                        {
                            textToArray[position] = input;
                        }

                        if (position == 3 || position == 4)
                        {
                            changed = true;
                        }
                        // Example: "10/1_/24" with '5' at 4 reads month 15, so the second month
                        // digit becomes '2', giving 12.
                        if (month > 12)
                        {
                            textToArray[4] = '2';
                            month = ((textToArray[3] - 48) * 10) + textToArray[4] - 48;
                            changed = true;
                        }
                        else
                            if (month < 1 && textToArray[3] != '_')
                            {
                                textToArray[4] = '1';
                                month = ((textToArray[3] - 48) * 10) + textToArray[4] - 48;
                                changed = true;
                            }

                        // An over-long day in a month is pulled back by rewriting the second day
                        // digit. Example: day 35 in April becomes 30.
                        switch (month)
                        {
                            case 1:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            // The February limit depends on the year 2000 + yy. Example: year 24
                            // is 2024, a leap year, so day 30 becomes 29. Both day digits are
                            // rewritten.
                            case 2:
                                if (day > 29 && DateTime.IsLeapYear(year + 2000))
                                {
                                    textToArray[0] = '2';
                                    textToArray[1] = '9';
                                }
                                else
                                    if (day > 28 && !DateTime.IsLeapYear(year + 2000))
                                    {
                                        textToArray[0] = '2';
                                        textToArray[1] = '8';
                                    }
                                break;

                            case 3:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 4:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 5:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 6:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 7:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 8:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 9:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 10:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 11:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 12:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;
                        }

                        // The day is reread from the possibly clamped array.
                        day = ((textToArray[0] - 48) * 10) + textToArray[1] - 48;
                        changed = true;
                        try
                        {
                            // A zero month or day only occurs here while fields are still blank.
                            // They are read as 1 just for the existence test.
                            if (month == 0)
                            {
                                month = 1;
                            }
                            if (day == 0)
                            {
                                day = 1;
                            }

                            year += 2000;
                            // Used only for the exception it throws when the date does not exist.
                            // The ro-RO culture reads the numbers day first.
                            DateTime.Parse(day + "/" + month.ToString() + "/" + year, new System.Globalization.CultureInfo("ro-RO", false));

                            // changed was set just above, so an existing date always rewrites Text
                            // and moves the caret. The caller then restores that caret without
                            // writing.
                            if (changed)
                            {
                                InternallyModified = true;
                                this.Text = new String(textToArray);
                                this.MoveForward();
                            }

                            isValid = true;
                        }
                        catch
                        {
                            // When typing a year digit makes the date invalid and the day before
                            // is valid, the second day digit is set to '1' and the digit is
                            // accepted.
                            try
                            {
                                if (position == 6 || position == 7)
                                {
                                    DateTime.Parse((day - 1).ToString() + "/" + month.ToString() + "/" + year.ToString(), new System.Globalization.CultureInfo("ro-RO", false));
                                    InternallyModified = true;
                                    textToArray[1] = '1';
                                    this.Text = new String(textToArray);
                                    this.MoveForward();
                                    isValid = true;
                                }
                            }
                            catch
                            {
                                isValid = false;
                            }
                        }
                    }
                    break;

                case InputMaskValidationFlags.AllowTime:
                    // First digits are limited (hours up to 2, minutes and seconds up to 5), and
                    // the whole value must not pass the maximum.
                    if (char.IsDigit(input))
                    {
                        bool validHourPart = true;
                        switch (position)
                        {
                            case 0:
                                if (int.Parse(input.ToString()) > 2)
                                {
                                    validHourPart = false;
                                }
                                break;

                            case 3:
                                if (int.Parse(input.ToString()) > 5)
                                {
                                    validHourPart = false;
                                }
                                break;
                            case 6:
                                if (int.Parse(input.ToString()) > 5)
                                {
                                    validHourPart = false;
                                }
                                break;
                        }

                        long timeValue = 0;
                        long maximumTimeValue = 2359;

                        // Masks longer than five characters include seconds, so the limit becomes
                        // 235959.
                        if (InputMask.Length > 5)
                        {
                            maximumTimeValue = 235959;
                        }


                        // Reads the digits in order with the new digit in place, literals skipped
                        // and blanks as 0. Example: "2_:__" with '3' at 1 gives 2300, which is
                        // within 2359.
                        for (int currentPosition = 0; currentPosition < this.Text.Length; currentPosition++)
                        {
                            if (currentPosition == position)
                            {
                                timeValue = timeValue * 10 + int.Parse(input.ToString());
                            }
                            else
                                if (char.IsDigit(Text[currentPosition]))
                                {
                                    timeValue = timeValue * 10 + int.Parse(Text[currentPosition].ToString());
                                }
                                else
                                    if (this.Text[currentPosition] == '_')
                                    {
                                        timeValue *= 10;
                                    }
                        }

                        // Example: '2' at 0 over "_5:__" gives 2500, which is too high, so the
                        // reset below turns the text into "20:__".
                        if (validHourPart == true && timeValue <= maximumTimeValue)
                        {
                            isValid = true;
                        }
                        else
                            if (validHourPart == true && position == 0)
                            {
                                // A first hour digit that pushes past the limit is accepted after
                                // resetting the second hour digit to '0'. OnPreviewTextInput then
                                // writes the digit and moves the caret.
                                try
                                {
                                    char[] chars = this.Text.ToCharArray();
                                    chars[1] = '0';
                                    this.Text = new String(chars);

                                    isValid = true;
                                }
                                catch
                                {
                                }
                            }
                    }
                    break;

                case InputMaskValidationFlags.AllowDateTime:
                    // Runs the date check on positions 0-7, then a time check on positions 10
                    // onward. The digit is accepted only when both pass, or by the hour reset
                    // below.
                    if (char.IsDigit(input))
                    {
                        bool validHourPart = true;
                        bool isDateValid = false;
                        bool changed = false;
                        int year, month, day;

                        string text = this.Text;

                        // A fully blank field is treated as "01/01/00, 00:00:00" for the checks,
                        // and those values end up in the rewritten text.
                        if (text == "__/__/__, __:__:__")
                        {
                            text = "01/01/00, 00:00:00";
                        }

                        char[] textToArray = text.ToCharArray();

                        if (position > 0)
                        {
                            text = text.Substring(0, position) + input.ToString() + text.Substring(position + 1);
                        }
                        else
                        {
                            text = input.ToString() + text.Substring(position + 1);
                        }

                        text = text.Replace('_', '0');

                        // Same day and month zero handling as the date check.
                        if ((text[0] == '0' && text[1] == '0') || (text[3] == '0' && text[4] == '0'))
                        {
                            if (position == 0 || position == 3)
                            {
                                textToArray[position + 1] = '1';
                            }
                            else
                            {
                                return false;
                            }
                        }

                        day = int.Parse(text.Substring(0, 2));
                        month = int.Parse(text.Substring(3, 2));
                        year = int.Parse(text.Substring(6, 2));

                        // Only date positions place the typed digit here. Time digits are placed
                        // through timeValue below.
                        if (position < 10)
                        {
                            textToArray[position] = input;
                        }

                        if (position == 3 || position == 4)
                        {
                            changed = true;
                        }
                        // Same month clamping as the date check: an over-12 month gets '2' as its
                        // second digit.
                        if (month > 12)
                        {
                            textToArray[4] = '2';
                            month = ((textToArray[3] - 48) * 10) + textToArray[4] - 48;
                            changed = true;
                        }
                        else
                            if (month < 1 && textToArray[3] != '_')
                            {
                                textToArray[4] = '1';
                                month = ((textToArray[3] - 48) * 10) + textToArray[4] - 48;
                                changed = true;
                            }

                        // Same day clamping per month as the date check.
                        switch (month)
                        {
                            case 1:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 2:
                                if (day > 29 && DateTime.IsLeapYear(year + 2000))
                                {
                                    textToArray[0] = '2';
                                    textToArray[1] = '9';
                                }
                                else
                                    if (day > 28 && !DateTime.IsLeapYear(year + 2000))
                                    {
                                        textToArray[0] = '2';
                                        textToArray[1] = '8';
                                    }
                                break;

                            case 3:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 4:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 5:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 6:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 7:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 8:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 9:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 10:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;

                            case 11:
                                if (day > 30)
                                {
                                    textToArray[1] = '0';
                                }
                                break;

                            case 12:
                                if (day > 31)
                                {
                                    textToArray[1] = '1';
                                }
                                break;
                        }

                        // The day is reread from the possibly clamped array.
                        day = ((textToArray[0] - 48) * 10) + textToArray[1] - 48;
                        changed = true;
                        try
                        {
                            if (month == 0)
                            {
                                month = 1;
                            }
                            if (day == 0)
                            {
                                day = 1;
                            }

                            year += 2000;
                            DateTime.Parse(day + "/" + month.ToString() + "/" + year, new System.Globalization.CultureInfo("ro-RO", false));

                            // This rewrite of Text and caret move happen even when the typed digit
                            // is in the time part.
                            if (changed)
                            {
                                InternallyModified = true;
                                this.Text = new String(textToArray);
                                this.MoveForward();
                            }

                            isDateValid = true;
                        }
                        catch
                        {
                            // Same year-digit fallback as the date check, which sets the second
                            // day digit to '1'.
                            try
                            {
                                if (position == 6 || position == 7)
                                {
                                    DateTime.Parse((day - 1).ToString() + "/" + month.ToString() + "/" + year.ToString(), new System.Globalization.CultureInfo("ro-RO", false));
                                    InternallyModified = true;
                                    textToArray[1] = '1';
                                    this.Text = new String(textToArray);
                                    this.MoveForward();
                                    isDateValid = true;
                                }
                            }
                            catch
                            {
                                isDateValid = false;
                            }
                        }

                        // Positions 10, 13 and 16 are the first digits of hours, minutes and
                        // seconds.
                        switch (position)
                        {
                            case 10:
                                if (int.Parse(input.ToString()) > 2)
                                {
                                    validHourPart = false;
                                }
                                break;

                            case 13:
                                if (int.Parse(input.ToString()) > 5)
                                {
                                    validHourPart = false;
                                }
                                break;

                            case 16:
                                if (int.Parse(input.ToString()) > 5)
                                {
                                    validHourPart = false;
                                }
                                break;
                        }

                        long timeValue = 0;
                        long maximumTimeValue = 2359;

                        // For the date-time layout the mask is longer than five characters, so
                        // seconds are included.
                        if (InputMask.Length > 5)
                        {
                            maximumTimeValue = 235959;
                        }

                        // Only the time part is read. The literals ':', ',' and ' ' are skipped,
                        // and blanks count as 0.
                        for (int currentPosition = 10; currentPosition < this.Text.Length; currentPosition++)
                        {
                            if (currentPosition == position)
                            {
                                timeValue = timeValue * 10 + int.Parse(input.ToString());
                            }
                            else
                                if (char.IsDigit(Text[currentPosition]))
                                {
                                    timeValue = timeValue * 10 + int.Parse(Text[currentPosition].ToString());
                                }
                                else
                                    if (this.Text[currentPosition] == '_')
                                    {
                                        timeValue *= 10;
                                    }
                        }

                        if (validHourPart == true && timeValue <= maximumTimeValue && isDateValid == true)
                        {
                            isValid = true;
                            // The six time digits are written back from timeValue. Example: 123456
                            // gives "12:34:56" at positions 10-17.
                            textToArray[10] = (char)((timeValue / 100000) + 48);
                            textToArray[11] = (char)((timeValue / 10000) % 10 + 48);
                            textToArray[13] = (char)((timeValue / 1000) % 10 + 48);
                            textToArray[14] = (char)((timeValue / 100) % 10 + 48);
                            textToArray[16] = (char)((timeValue / 10) % 10 + 48);
                            textToArray[17] = (char)(timeValue % 10 + 48);

                            InternallyModified = true;
                            this.Text = new String(textToArray);
                        }
                        else
                            if (validHourPart == true && position == 10)
                            {
                                try
                                {
                                    InternallyModified = true;

                                    textToArray = this.Text.ToCharArray();
                                    textToArray[10] = input;
                                    textToArray[11] = '0';
                                    this.Text = new String(textToArray);

                                    isValid = true;
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // The digit is rejected: the caret goes back to its slot, which the
                                // date part may have passed.
                                this._caretIndex = this.CaretIndex = position;
                            }
                    }
                    break;

            }

            return isValid;
        }

        /// <summary>
        /// One character per slot: '_' for placeholders and the character itself for literals. This
        /// is the blank display used by coercion and by DeleteSelectedText.
        /// </summary>
        private string GetDefaultText()
        {
            StringBuilder text = new StringBuilder();
            foreach (InputMaskChar maskChar in this._maskChars)
            {
                text.Append(maskChar.GetDefaultChar());
            }
            return text.ToString();
        }

        /// <summary>
        /// Moves to the next placeholder after _caretIndex, or to the end (slot count) if none is
        /// left. Example: "99:99" from 1 goes to 3. Already at the end, it does nothing.
        /// </summary>
        private void MoveForward()
        {
            for (int index = this._caretIndex; index < this._maskChars.Count; )
            {
                ++index;
                if ((index == this._maskChars.Count) || !this._maskChars[index].IsLiteral())
                {
                    this._caretIndex = this.CaretIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// Moves to the previous placeholder before _caretIndex, stopping at 0 even when slot 0 is
        /// a literal. Example: "99:99" from 3 goes to 1.
        /// </summary>
        private void MoveBack()
        {
            for (int index = this._caretIndex; index > 0; )
            {
                --index;
                if ((index == 0) || !this._maskChars[index].IsLiteral())
                {
                    this._caretIndex = this.CaretIndex = index;
                    break;
                }
            }
        }
        #endregion //Private Methods

        #region Private Data Properties

        /// <summary>
        /// Static, so it is shared by every MaskedTextBox instance. Checks set it after rewriting
        /// Text, and OnPreviewTextInput reads it and clears it after each input.
        /// </summary>
        private static bool InternallyModified;
        /// <summary>
        /// One entry per mask character, in order. Slot indexes equal text indexes because coerced
        /// Text has exactly this many characters.
        /// </summary>
        private List<InputMaskChar> _maskChars;
        /// <summary>
        /// Private copy of the caret. It is updated on click, on text input and by the move
        /// helpers, and MoveForward and MoveBack start from it.
        /// </summary>
        private int _caretIndex;

        #endregion //Private Data Properties
    }
}
