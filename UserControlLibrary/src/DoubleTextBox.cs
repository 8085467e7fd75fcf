/*
 * Provides a WinForms numeric entry control built from a TextBox, a small VScrollBar and an
 * ErrorProvider, where the number must lie between Minimum and Maximum with inclusive or exclusive
 * bounds. Typing marks the text dirty, and the Value getter parses it again only when needed,
 * caching the result in m_dValue. Arrow keys, scroll-bar clicks and the mouse wheel all go through
 * NudgeControlValue, which steps by Increment, pulls the result into range and writes it back
 * through the Value setter. The Validating events of both the control and its textbox run
 * ValidateAndReportError, which shows a range message beside the scroll bar and keeps focus while
 * the text is invalid. An optional NullText/NullValue pair lets a chosen string stand for a
 * sentinel double, and the Value setter does nothing until Load has run.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;

namespace UserControlLibrary
{
    /// <summary>
    /// WinForms UI control for input of Double and Integer values. Programmer supplies 
    /// Max,Min,FormstStr,Increment so that MouseWheel and Arrows can be used to change values in editbox.
    /// ErrorProvider is used to announce input errors to user.
    /// </summary>
    [Description("WinForms UI control for input of Double and Integer values. Programmer supplies Max,Min,FormstStr,Increment so that MouseWheel and Arrows can be used to change values in editbox.  ErrorProvider is used to announce input errors to user.")]
    [System.Drawing.ToolboxBitmap(typeof(DoubleTextBox), "DoubleTextBox.DoubleTextBox.ico")]
    public class DoubleTextBox : UserControl
    {
        #region Constructor Destructor

        /// <summary>
        /// Defaults are inclusive bounds, range 0 (the unset m_dMin) to 100, step 1, format
        /// ".0000", empty NullText and NullValue -1.
        /// </summary>
        public DoubleTextBox()
        {
            InitializeComponent();
            m_boUseInclusiveMax = true;
            m_boUseInclusiveMin = true;
            // Starting dirty makes the first Value read parse the textbox instead of returning the
            // unset cache of 0.
            m_boTextBoxStringIsDirty = true;
            m_sFormatStr = ".0000";
            m_dMax = 100.0;
            m_dIncrement = 1.0;
            m_sNullText = "";
            m_dNullValue = -1.0;
            // IsNullValue treats any double within this distance of NullValue as the null value.
            m_dNullValueTolerance = .00001;

            // Must come after InitializeComponent, because it hooks events of m_txtBox, which is
            // created there.
            PostInitialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion Constructor Destructor


        #region PostInitialize

        /// <summary>
        /// Hooks binding changes for the integer/FormatStr check and the textbox wheel for nudging.
        /// </summary>
        private void PostInitialize()
        {
            DataBindings.CollectionChanged += new CollectionChangeEventHandler(DataBindings_CollectionChanged);
            m_txtBox.MouseWheel += new MouseEventHandler(m_txtBox_MouseWheel);
        }
        #endregion



        #region Windows Form Designer generated code

        /// <summary>
        /// The scroll bar starts disabled at position 2 of its 1..3 range; m_txtBox_Enter enables
        /// it and m_txtBox_Leave disables it again.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_txtBox = new System.Windows.Forms.TextBox();
            this.m_vsbScrollBar = new System.Windows.Forms.VScrollBar();
            this.m_errDblTxtBox = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_errDblTxtBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_txtBox
            // 
            this.m_txtBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_txtBox.Location = new System.Drawing.Point(0, 0);
            this.m_txtBox.Name = "m_txtBox";
            this.m_txtBox.Size = new System.Drawing.Size(100, 20);
            this.m_txtBox.TabIndex = 0;
            this.m_txtBox.TextChanged += new System.EventHandler(this.m_txtBox_TextChanged);
            this.m_txtBox.Enter += new System.EventHandler(this.m_txtBox_Enter);
            this.m_txtBox.GotFocus += new System.EventHandler(this.m_txtBox_GotFocus);
            this.m_txtBox.KeyDown += new KeyEventHandler(this.m_txtBox_KeyDown);
            this.m_txtBox.KeyPress += new KeyPressEventHandler(this.m_txtBox_KeyPress);
            this.m_txtBox.Leave += new System.EventHandler(this.m_txtBox_Leave);
            this.m_txtBox.LostFocus += new System.EventHandler(this.m_txtBox_LostFocus);
            this.m_txtBox.Validating += new System.ComponentModel.CancelEventHandler(this.m_txtBox_Validating);
            // 
            // m_vsbScrollBar
            // 
            this.m_vsbScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_vsbScrollBar.Enabled = false;
            this.m_vsbScrollBar.LargeChange = 1;
            this.m_vsbScrollBar.Location = new System.Drawing.Point(88, 0);
            this.m_vsbScrollBar.Maximum = 3;
            this.m_vsbScrollBar.Minimum = 1;
            this.m_vsbScrollBar.Name = "m_vsbScrollBar";
            this.m_vsbScrollBar.Size = new System.Drawing.Size(17, 20);
            this.m_vsbScrollBar.TabIndex = 1;
            this.m_vsbScrollBar.Value = 2;
            this.m_vsbScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_vsbScrollBar_Scroll);
            // 
            // m_errDblTxtBox
            // 
            this.m_errDblTxtBox.ContainerControl = this;
            // 
            // DoubleTextBox
            // 
            this.Controls.Add(this.m_vsbScrollBar);
            this.Controls.Add(this.m_txtBox);
            this.Name = "DoubleTextBox";
            this.Size = new System.Drawing.Size(120, 20);
            this.Load += new System.EventHandler(this.DoubleTextBox_Load);
            this.Leave += new System.EventHandler(this.DoubleTextBox_Leave);
            this.Validating += new System.ComponentModel.CancelEventHandler(this.DoubleTextBox_Validating);
            this.Validated += new System.EventHandler(this.DoubleTextBox_Validated);
            ((System.ComponentModel.ISupportInitialize)(this.m_errDblTxtBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code


        #region Public Methods

        /// <summary>
        /// Uses the same ErrorProvider slot as ClearErrors and ValidateAndReportError, so the next
        /// validation, or a nudge that leaves valid text, replaces or clears a message set here.
        /// </summary>
        [Description("Used by the _Validating function that callers implement. This is for validation that is IN ADDITION to the standard validation that is done by this class.")]
        public string ExtraValidationErrorMsg
        {
            get
            {
                return this.m_errDblTxtBox.GetError( m_vsbScrollBar );
            }
            set
            {
                this.m_errDblTxtBox.SetError( m_vsbScrollBar, value );
            }
        }


        /// <summary>
        /// Raised from TextChanged for in-range text, after a nudge that moved the value, and after
        /// any scroll event that leaves valid text.
        /// </summary>
        [Category("Data"), 
         Description("Occurs when the double is changed, and the value to which it is changed is a valid numeric value.")]
        public event EventHandler DoubleTextValueChanged;


        /// <summary>
        /// Raised from TextChanged whenever IsValid passes, which includes allowed NullText that is
        /// not a number.
        /// </summary>
        [Category("Data"),
         Description( "Occurs when the double is changed, and the value to which it is changed is either a valid numeric value, or can be returned as the NullValue." )]
        public event EventHandler DoubleTextValueExChanged;


        [Description("True if the minimum value is itself allowed in the textbox. (inclusive)")]
        public bool UseInclusiveMin
        {
            get
            {
                return this.m_boUseInclusiveMin;
            }
            set
            {
                this.m_boUseInclusiveMin = value;
            }
        }


        [Description("True if the maximum value is itself allowed in the textbox. (inclusive)")]
        public bool UseInclusiveMax
        {
            get
            {
                return this.m_boUseInclusiveMax;
            }
            set
            {
                this.m_boUseInclusiveMax = value;
            }
        }


        public bool IsEmpty
        {
            get
            {
                // Whitespace-only text counts as empty whatever NullText is.
                return ( (m_txtBox.Text.Trim().Length <= 0) ? true : false );
            }
        }

        /// <summary>
        /// Also prefixed with "#,#" to format the bounds in the error message, and checked by
        /// DataBindings_CollectionChanged against Int32 bindings. For example, 0.5 with ".0000"
        /// shows as ".5000".
        /// </summary>
        [Description("Used to format the numeric value when it is displayed in the textbox and in the ErrorInfo window (quotes not required). " +
                     "\rExample for Double: '.000' or '0.000'. " +
                     "\rExample for Integer: '0'. " +
                     "\rDo NOT use 'd' or 'n' or a comma !")]
        public String FormatStr
        {
            get
            {
                return m_sFormatStr;
            }
            set
            {
                m_sFormatStr = value;
            }
        }


        /// <summary>
        /// Changing the bound does not revalidate the current text; the next TextChanged, nudge or
        /// validation does.
        /// </summary>
        [Description("The minimum value that the validation rules will allow the user to input into the textbox. (Also see UseInclusiveMin)")]
        public double Minimum
        {
            get
            {
                return m_dMin;
            }
            set
            {
                m_dMin = value;
            }
        }


        [Description("The maximum value that the validation rules will allow the user to input into the textbox. (Also see UseInclusiveMax)")]
        public double Maximum
        {
            get
            {
                return m_dMax;
            }
            set
            {
                m_dMax = value;
            }
        }

        /// <summary>
        /// Also sets the first value inside an exclusive bound (Minimum + Increment, Maximum -
        /// Increment). If its size is 1e-6 or less, the arrow keys are not handled.
        /// </summary>
        [Description("This value will be added to (or subtracted from) the editbox value when the user activates the ArrowKeys, ScrollBar, or MouseWheel controls")]
        public double Increment
        {
            get
            {
                return m_dIncrement;
            }
            set
            {
                m_dIncrement = value;
            }
        }


        [Browsable( false )]
        [Description("The value in the textbox, as a double (will throw an exception if the conversion to double fails)")]
        public double Value
        {
            get
            {
                // When the text has not changed since the last read or write, the cached m_dValue
                // is returned without parsing.
                if (m_boTextBoxStringIsDirty)
                {
                    try
                    {
                        if (NullTextIsAllowed && NullTextIsPresent)
                        {
                            m_dValue = NullValue;
                        }
                        else
                        {
                            m_dValue = Convert.ToDouble(m_txtBox.Text);
                        }
                    }
                    catch (Exception) // m_txtBox does not contain value that can be parsed as double
                    {
                        // ContainsValidValue is false for text that does not parse and for
                        // out-of-range numbers. Such text gets 0 in design mode and otherwise one
                        // more parse with invariant culture, whose exception leaves the getter.
                        if (!ContainsValidValue())
                        {
                            if (DesignMode)
                            {
                                m_dValue = 0;
                            }
                            else
                            {
                                m_dValue = Convert.ToDouble( m_txtBox.Text, NumberFormatInfo.InvariantInfo );
                            }
                        }
                        else
                        {
                            throw; // otherwise rethrow exception
                        }
                    }
                }
                // Reached only when no exception escaped, so a failed read leaves the text dirty.
                m_boTextBoxStringIsDirty = false;
                return m_dValue;
            }
            
            // Assigning the text raises TextChanged, which sets the dirty flag and, for in-range
            // text, overwrites m_dValue with the parsed formatted text. For example, with ".0000"
            // and range 0..100, writing 2.123456 shows "2.1235", and Value then reads 2.1235.
            set
            {
                if (m_boIsLoaded)
                {
                    String sNewVal = value.ToString( m_sFormatStr );
                    double dNewVal = value;
                    // A value near NullValue is shown as NullText and stored as exactly NullValue,
                    // but only while NullText is allowed.
                    if (IsNullValue( value ))
                    {
                        dNewVal = NullValue;
                        sNewVal = NullText;
                    }
                    m_dValue = dNewVal;
                    m_txtBox.Text = sNewVal;
                    // Cleared after the text assignment, so the getter returns m_dValue instead of
                    // reparsing the new text.
                    m_boTextBoxStringIsDirty = false;
                }
            }
        }


        [Description("The value in the DoubleTextBox, as a raw string (no NullValue-filtering is done).")]
        public string TextValue
        {
            get
            {
                return m_txtBox.Text;
            }
            set
            {
                m_txtBox.Text = value;
                // Unlike Value, this writes even before Load and applies no formatting.
                m_boTextBoxStringIsDirty = true;
            }
        }


        [Browsable(true)]
        public override string Text
        {
            // Goes through Value, so unparsable text can throw here, and the number comes back
            // with the default ToString rather than FormatStr.
            get
            {
                return this.Value.ToString();
            }
            set
            {
                double d;
                // Numeric strings go through the Value setter and follow its formatting and Load
                // rules; anything else is stored raw through TextValue.
                bool bIsNumber = Double.TryParse( value, System.Globalization.NumberStyles.Float, NumberFormatInfo.CurrentInfo, out d );
                if (bIsNumber)
                {
                    this.Value = d;
                    return;
                }
                this.TextValue = value;
            }
        }


        [Bindable(true)]
        public double DataBindableValue
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = value;
            }
        }


        bool IsNullValue(double dTryMe)
        {
            bool bRet = false;
            if ( NullTextIsAllowed ) // value will match dTryMe only when NullTextIsAllowed is true
            {
                // For example, with NullValue -1 and tolerance 0.00001, -1.000005 matches and
                // -1.0001 does not.
                bRet = ((Math.Abs( NullValue - dTryMe ) < m_dNullValueTolerance) ? true : false);
            }
            return bRet;
        }


        /// <summary>
        /// Empties the single ErrorProvider message shown beside the scroll bar.
        /// </summary>
        public void ClearErrors()
        {
            m_errDblTxtBox.SetError( m_vsbScrollBar, "" );
        }



        private bool IsValid()
        {
            bool bContainsValidValue = false;
            return IsValid( ref bContainsValidValue );
        }

        /// <summary>
        /// Allowed NullText counts as valid but leaves boContainsValidValue false, so callers know
        /// not to convert the text to a number.
        /// </summary>
        private bool IsValid(ref bool boContainsValidValue)
        {
            bool bRet = true;
            boContainsValidValue = false;
            if (NullTextIsAllowed && NullTextIsPresent)
            {
                return bRet;
            }

            bRet = boContainsValidValue = ContainsValidValue();
            
            return bRet;
        }


        public bool ContainsValidValue()
        {
            bool bRet;
            double dVal;
            // Accepts surrounding whitespace, a leading sign, a decimal point, group separators
            // and an exponent in the current culture. Parentheses and currency symbols are
            // refused, and empty text fails.
            bRet = Double.TryParse( m_txtBox.Text,
                                    System.Globalization.NumberStyles.AllowLeadingWhite |
                                        System.Globalization.NumberStyles.AllowTrailingWhite |
                                        System.Globalization.NumberStyles.AllowLeadingSign |
                                        System.Globalization.NumberStyles.AllowDecimalPoint |
                                        System.Globalization.NumberStyles.AllowThousands |
                                        System.Globalization.NumberStyles.AllowExponent,
                                    NumberFormatInfo.CurrentInfo,
                                    out dVal );
            if (true == bRet)
            {
                // For example, with range 0..100, "1e2" passes when UseInclusiveMax is true and
                // fails when it is false.
                bRet = (SatisfiesMinConstraint( dVal ) && SatisfiesMaxConstraint( dVal )) ? true : false;
            }
            return bRet;
        }


        private bool SatisfiesMaxConstraint(double dVal)
        {
            if (false == m_boUseInclusiveMax)
            {
                return (dVal < m_dMax);
            }
            return (dVal <= m_dMax);
        }


        private bool SatisfiesMinConstraint(double dVal)
        {
            if (false == m_boUseInclusiveMin)
            {
                return (m_dMin < dVal);
            }
            return (m_dMin <= dVal);
        }


        /// <summary>
        /// Static forms of the bound checks that read another instance through its public
        /// properties.
        /// </summary>
        public static bool SatisfiesMinConstraint(double dVal, DoubleTextBox dtxTextBox)
        {
            if (false == dtxTextBox.UseInclusiveMin)
            {
                return (dtxTextBox.Minimum < dVal);
            }
            return (dtxTextBox.Minimum <= dVal);
        }


        public static bool SatisfiesMaxConstraint(double dVal, DoubleTextBox dtxTextBox)
        {
            if (false == dtxTextBox.UseInclusiveMax)
            {
                return (dVal < dtxTextBox.Maximum);
            }
            return (dVal <= dtxTextBox.Maximum);
        }

        #endregion Public Methods


        #region Protected Methods


        [Browsable(true)]
        protected virtual void OnDoubleTextValueChanged(EventArgs args)
        {
            // The args parameter is not passed on; subscribers always receive EventArgs.Empty.
            if (null != DoubleTextValueChanged)
            {
                DoubleTextValueChanged( this, EventArgs.Empty );
            }
        }


        [Browsable(true)]
        protected virtual void OnDoubleTextValueExChanged(EventArgs args)
        {
            if (null != DoubleTextValueExChanged)
            {
                DoubleTextValueExChanged( this, EventArgs.Empty );
            }
        }
        #endregion Protected Methods


        #region Private Methods



        private void m_vsbScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            m_txtBox.Focus(); // forces validation to occur
            // EndScroll, which follows each click, causes no nudge; thumb-drag and First/Last
            // types set no direction either.
            if (e.Type != ScrollEventType.EndScroll)
            {
                NudgeDirection enumDirection = NudgeDirection.eNone;
                if (ScrollEventType.SmallDecrement == e.Type || ScrollEventType.LargeDecrement == e.Type)
                {
                    // A vertical scroll bar's top arrow decrements it, so decrements map to eUp
                    // and the top arrow raises the number.
                    enumDirection = NudgeDirection.eUp;
                }
                else if (ScrollEventType.SmallIncrement == e.Type || ScrollEventType.LargeIncrement == e.Type)
                {
                    enumDirection = NudgeDirection.eDown;
                }

                if (NudgeDirection.eNone != enumDirection)
                {
                    NudgeControlValue( enumDirection );
                }
            }

            // Runs for every scroll event, EndScroll included, whether or not the value moved.
            if (IsValid())
            {
                OnDoubleTextValueChanged( EventArgs.Empty );
            }
        }


        private void m_txtBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Cleared on every key so only the KeyPress right after a rejected key is suppressed.
            m_boInvalidKeyHit = false;
            double dAmt = 0;
            NudgeDirection iDirection = NudgeDirection.eNone;
            switch (e.KeyValue)
            {
                case (int)Keys.Up:
                    dAmt = m_dIncrement;
                    iDirection = NudgeDirection.eUp;
                    break;
                case (int)Keys.Down:
                    dAmt = -m_dIncrement;
                    iDirection = NudgeDirection.eDown;
                    break;
                // Caches the number only for in-range text; Enter itself is not marked handled.
                case (int)Keys.Enter:
                    if (ContainsValidValue())
                    {
                        m_dValue = Convert.ToDouble( m_txtBox.Text );
                    }
                    break;
                case (int)Keys.Back:
                    break;
                case (int)Keys.Left:
                    break;
                case (int)Keys.Right:
                    break;
                case (int)Keys.NumPad0:
                    break;
                case (int)Keys.NumPad1:
                    break;
                case (int)Keys.NumPad2:
                    break;
                case (int)Keys.NumPad3:
                    break;
                case (int)Keys.NumPad4:
                    break;
                case (int)Keys.NumPad5:
                    break;
                case (int)Keys.NumPad6:
                    break;
                case (int)Keys.NumPad7:
                    break;
                case (int)Keys.NumPad8:
                    break;
                case (int)Keys.NumPad9:
                    break;
                // Lets an exponent be typed.
                case (int)Keys.E:
                    break;
                case (int)Keys.D0:
                    break;
                case (int)Keys.D1:
                    break;
                case (int)Keys.D2:
                    break;
                case (int)Keys.D3:
                    break;
                case (int)Keys.D4:
                    break;
                case (int)Keys.D5:
                    break;
                case (int)Keys.D6:
                    break;
                case (int)Keys.D7:
                    break;
                case (int)Keys.D8:
                    break;
                case (int)Keys.D9:
                    break;
                case (int)Keys.Add:
                    break;
                case (int)Keys.Subtract:
                    break;
                case (int)Keys.Oemplus:
                    break;
                case (int)Keys.OemMinus:
                    break;
                default:
                    // Any other key, the decimal separator key included, marks the following
                    // KeyPress for suppression. KeyPress then exempts the separator character
                    // itself and control characters, such as Ctrl+C's copy.
                    m_boInvalidKeyHit = true;
                    break;
            } // end of switch


            // dAmt only gates the nudge; NudgeControlValue reads m_dIncrement itself. Handled
            // keeps the textbox from also moving the caret.
            if ((Math.Abs( dAmt ) > 0.000001) && (NudgeDirection.eNone != iDirection))
            {
                if (NudgeControlValue( iDirection ))
                {
                    // Raised only when the nudge changed the value, besides any raise from
                    // TextChanged when the new text is written.
                    OnDoubleTextValueChanged( System.EventArgs.Empty );
                }
                e.Handled = true;
            }
            // Forwards the key to subscribers of this control's own KeyDown event.
            OnKeyDown( e );
        }
        


        private void m_txtBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only the first character of the culture's decimal separator is compared. Control
            // characters (Ctrl+C, Ctrl+V, Ctrl+X ...) pass, so the clipboard shortcuts work.
            if (m_boInvalidKeyHit && !Char.IsControl( e.KeyChar ) && (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0] != e.KeyChar))
            {
                // Handled drops the character before it reaches the textbox.
                e.Handled = true;
            }
            
            m_boInvalidKeyHit = false;
        }


        private void m_txtBox_MouseWheel(object sender, MouseEventArgs e)
        {
            // The sign of Delta gives the direction, so a step under 120 (e.g. +60) counts too.
            NudgeDirection iDirection = (e.Delta > 0) ? NudgeDirection.eUp : NudgeDirection.eDown;
            if (NudgeControlValue( iDirection ))
            {
                OnDoubleTextValueChanged( System.EventArgs.Empty );
            }
            // Passes the wheel event on to subscribers of this control's MouseWheel event.
            OnMouseWheel( e ); 
        }


        /// <summary>
        /// Returns true if the text was unparsable or the value moved by more than 1e-7, and
        /// callers raise DoubleTextValueChanged only then.
        /// </summary>
        private bool NudgeControlValue(NudgeDirection iDirection)
        {
            double d;
            // Group separators are accepted, as in ContainsValidValue, so "1,250" is a number.
            bool bIsNumber = Double.TryParse( m_txtBox.Text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, NumberFormatInfo.CurrentInfo, out d);
            double dNewCtrlValue;
            if (!bIsNumber)
            {
                // For unparsable text, including empty or NullText, the direction is ignored.
                // SatisfiesMinConstraint(m_dMin) holds only when the minimum is inclusive; with an
                // exclusive minimum 0, step 1 and maximum 100, the result is 1.
                if (SatisfiesMinConstraint( m_dMin ))
                {
                    dNewCtrlValue = m_dMin;
                }
                else if ((SatisfiesMinConstraint( m_dMin + m_dIncrement )) && (SatisfiesMaxConstraint( m_dMin + m_dIncrement )))
                {
                    dNewCtrlValue = m_dMin + m_dIncrement;
                }
                else
                {
                    dNewCtrlValue = 0;
                }

                Value = dNewCtrlValue;
            }
            else // editbox does contain value that can be parsed as double
            {
                if (NudgeDirection.eUp == iDirection)
                {
                    // With range 0..10 inclusive and step 3, "9" steps to 12, fails the maximum
                    // and is clamped to 10.
                    dNewCtrlValue = (d + m_dIncrement);
                    if ( SatisfiesMaxConstraint( dNewCtrlValue ))
                    {
                        if ( SatisfiesMinConstraint( dNewCtrlValue ) )
                        {
                            Value = dNewCtrlValue;
                        }
                        else
                        {
                            // A sum still below the minimum means the text was under range, so the
                            // value jumps to the first allowed value, e.g. "-5" with step 3 and
                            // inclusive minimum 0 becomes 0.
                            dNewCtrlValue = (m_boUseInclusiveMin) ? m_dMin : (m_dMin + m_dIncrement);
                            Value = dNewCtrlValue;
                        }
                    }
                    else
                    {
                        dNewCtrlValue = (true == m_boUseInclusiveMax) ? m_dMax : (m_dMax - m_dIncrement);
                        // Keeps an in-range value above the clamp target, so an up nudge never
                        // lowers it. For example, with exclusive maximum 10 and step 3 the target
                        // is 7, and "9" stays 9 with a false return.
                        if ( SatisfiesMaxConstraint(d) && d > dNewCtrlValue)
                        {
                            dNewCtrlValue = d;
                        }
                        Value = dNewCtrlValue;
                    }
                }
                else
                {
                    dNewCtrlValue = (d - m_dIncrement);
                    if ( SatisfiesMinConstraint( dNewCtrlValue ) )
                    {
                        if ( SatisfiesMaxConstraint( dNewCtrlValue ) )
                        {
                            Value = dNewCtrlValue;
                        }
                        else
                        {
                            dNewCtrlValue = (m_boUseInclusiveMax) ? m_dMax : (m_dMax- m_dIncrement);
                            Value = dNewCtrlValue;
                        }
                    }
                    else
                    {
                        // Out-of-range text is pulled into range whatever the direction: "-5"
                        // nudged down with inclusive minimum 0 becomes 0 and returns true.
                        dNewCtrlValue = (m_boUseInclusiveMin) ? m_dMin : (m_dMin + m_dIncrement);
                        if ( SatisfiesMinConstraint(d) && d < dNewCtrlValue )
                        {
                            dNewCtrlValue = d;
                        }
                        Value = dNewCtrlValue;
                    }
                }
            }
            m_txtBox.Focus();
            // Only clears a shown error once the text is valid; it never sets one.
            if (IsValid())
            {
                m_errDblTxtBox.SetError( m_vsbScrollBar, "" );
            }
            // When TryParse fails, d is 0 but the !bIsNumber test decides first.
            return ( !bIsNumber || (Math.Abs((d - dNewCtrlValue)) > 0.0000001) );
        }



        /// <summary>
        /// Keeps the cache in step when focus leaves; text that is neither valid nor allowed
        /// NullText leaves m_dValue unchanged.
        /// </summary>
        private void m_txtBox_LostFocus(object sender, EventArgs e)
        {
            if (ContainsValidValue())
            {
                m_dValue = Convert.ToDouble( m_txtBox.Text );
                return;
            }
            if (NullTextIsAllowed && NullTextIsPresent)
            {
                m_dValue = NullValue;
            }
        }


        [Description("String that is accepted from user and displayed when NullTextIsAllowed is true.")]
        public string NullText
        {
            get
            {
                return m_sNullText;
            }
            set
            {
                m_sNullText = value;
            }
        }

        [Description("Double value that is returned to callers (in the Value property) when the NullText is present and allowed.")]
        public double NullValue
        {
            get
            {
                return m_dNullValue;
            }
            set
            {
                m_dNullValue = value;
            }
        }


        /// <summary>
        /// False by default, and while false NullText and NullValue have no effect on validation or
        /// on Value.
        /// </summary>
        [Description("True if the string in NullText is allowed as input from the user.")]
        public bool NullTextIsAllowed
        {
            get
            {
                return m_boNullTextIsAllowed;
            }
            set
            {
                m_boNullTextIsAllowed = value;
            }
        }

        /// <summary>
        /// Does not check NullTextIsAllowed, so callers pair the two.
        /// </summary>
        [Browsable( false ),
        Description( "True if the text currently in the control is the NullText." )]
        public bool NullTextIsPresent
        {
            get
            {
                string sTrimmedUserValue = TextValue.Trim();
                string sTrimmedNullText = NullText.Trim();
                // Both sides are trimmed and compared case-sensitively, so with NullText "N/A", "
                // N/A " matches and "n/a" does not.
                return ((1 > sTrimmedUserValue.Length) && (1 > sTrimmedNullText.Length)) || (sTrimmedUserValue.Equals( sTrimmedNullText ));
            }
        }

        private void m_txtBox_GotFocus(object sender, EventArgs e)
        {
            // Selecting everything on focus means typing replaces the whole number.
            m_txtBox.SelectAll();
        }


        private void m_txtBox_TextChanged(object sender, EventArgs e)
        {
            m_boTextBoxStringIsDirty = true;
            bool boContainsValidValue = false;
            bool bIsValid = IsValid( ref boContainsValidValue );
            try
            {
                if (bIsValid)
                {
                    OnDoubleTextValueExChanged( System.EventArgs.Empty );

                    if (boContainsValidValue)
                    {
                        m_dValue = Convert.ToDouble( m_txtBox.Text );
                        OnDoubleTextValueChanged( System.EventArgs.Empty );
                    }
                }
            }
            catch (Exception ex)
            {
                m_txtBox.Text = ex.Message;
                throw;
            }
        }


        private void DoubleTextBox_Load(object sender, EventArgs e)
        {
            // Puts the scroll bar back in the middle of its 1..3 range.
            m_vsbScrollBar.Value = 2;
            if ( (NullTextIsAllowed) && (NullTextIsPresent) )
            {
                this.Text = NullText;
            }
            // Set last; from here on the Value setter writes the textbox.
            m_boIsLoaded = true;
        }


        private void DoubleTextBox_Validating(object sender, CancelEventArgs e)
        {
            DoValidating( sender, e );
        }


        private void m_txtBox_Validating(object sender, CancelEventArgs e)
        {
            DoValidating( sender, e );
        }


        /// <summary>
        /// Both the control's and the inner textbox's Validating events run this, so validation
        /// happens when focus leaves either one.
        /// </summary>
        private void DoValidating(object sender, CancelEventArgs e)
        {
            // Passing a non-null string makes ValidateAndReportError write its result to the
            // ErrorProvider.
            string sIrrelevant = "";
            bool bSuccess = ValidateAndReportError( ref sIrrelevant );
            /// Cancel the validating event if validation fails.  
            /// This will keep the focus on the DoubleTextBox.
            e.Cancel = !bSuccess;
        }


        /// <summary>
        /// With null sErrors the text is checked but no message is built or shown. Otherwise
        /// sErrors is reset and written to the ErrorProvider, where an empty string clears any
        /// earlier message.
        /// </summary>
        public bool ValidateAndReportError(ref string sErrors) 
        {
            if (null != sErrors)
            {
                sErrors = "";
            }
            
            bool boRet = true;

            /// if control is no longer enabled, then clear errors and don't validate
            if (false == m_txtBox.Enabled)
            {
                m_errDblTxtBox.SetError( m_vsbScrollBar, "");
                return boRet;
            }

            boRet = IsValid();
            if ( (false == boRet) && (null != sErrors))
            {
                // For example, range 0..1000 inclusive with FormatStr ".00" gives "#,#.00" and the
                // text "greater than or equal to .00 and less than or equal to 1,000.00" in en-US.
                string sBoundFormatStr = "#,#" + m_sFormatStr;
                sErrors = "ERROR: The value must be greater than " + (m_boUseInclusiveMin ? "or equal to " : "") + m_dMin.ToString( sBoundFormatStr, NumberFormatInfo.CurrentInfo ) +
                          " and less than " + (m_boUseInclusiveMax ? "or equal to " : "") + m_dMax.ToString( sBoundFormatStr, NumberFormatInfo.CurrentInfo );
            }

            if (null != sErrors)
            {
                m_errDblTxtBox.SetError( m_vsbScrollBar, sErrors );
            }

            return boRet;
        }


        private void DoubleTextBox_Validated(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Caches the number when focus leaves the whole control, only for in-range text.
        /// </summary>
        private void DoubleTextBox_Leave(object sender, EventArgs e)
        {
            if (ContainsValidValue())
            {
                m_dValue = Convert.ToDouble(m_txtBox.Text);
            }
        }


        /// <summary>
        /// Runs on both adding and removing a binding. It reports a failed Trace assertion when a
        /// binding targets an Int32 property while FormatStr contains a decimal point; FormatStr is
        /// not checked again if changed later.
        /// </summary>
        private void DataBindings_CollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            if (null == e.Element)
            {
                return;
            }

            // check for data binding to integer, but with FormatStr that is expecting non-zero decimal places
            Binding ctrlBinding = (Binding)e.Element;
            string sBindingField = ctrlBinding.BindingMemberInfo.BindingField;
            Type sourceType = ctrlBinding.DataSource.GetType();
            // Only one BindingSource level is unwrapped, to reach the type that declares the bound
            // property.
            if (sourceType == typeof( System.Windows.Forms.BindingSource ))
            {
                sourceType = ((System.Windows.Forms.BindingSource)ctrlBinding.DataSource).DataSource.GetType();
            }


            // use the BindingField to find the Type of the bound property
            System.Type boundPropertyType = null;
            System.Type tyInt = typeof( System.Int32 );
            if (sBindingField.Length > 0)
            {
                System.Reflection.PropertyInfo boundProperty = sourceType.GetProperty( sBindingField );
                // A property name that the type does not have leaves the type null, so no
                // assertion is made.
                boundPropertyType = (null != boundProperty) ? boundProperty.PropertyType : null;
            }
            else
            {
                // With no member name, the data source type itself is compared with Int32.
                boundPropertyType = sourceType;
            }

            if ((boundPropertyType == tyInt) && (FormatStr.IndexOf( "." ) > -1 ))
            {
                Trace.Assert(false, string.Format( "DoubleTextBox - {0}.FormatStr = \"{1}\" is invalid when using DataBinding with integer Property \"{2}\".", Name, FormatStr, sourceType.ToString() + "." + sBindingField ));
            }
        }

        private void m_txtBox_Enter(object sender, EventArgs e)
        {
            /// Enable the ScrollBar when textbox is entered, to allow use of VScrollBar for drag/nudge controls
            this.m_vsbScrollBar.Enabled = true;
        }


        private void m_txtBox_Leave(object sender, EventArgs e)
        {
            this.m_vsbScrollBar.Enabled = false;
        }


        #endregion Private Methods



        #region PrivateMembers

        /// <summary>
        /// These values are only compared, never used as numbers.
        /// </summary>
        enum NudgeDirection { eUp = 1, eNone = 0, eDown = -1 };


        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox m_txtBox;
        private System.Windows.Forms.VScrollBar m_vsbScrollBar;
        private System.Windows.Forms.ErrorProvider m_errDblTxtBox;

        private bool m_boUseInclusiveMax;
        private bool m_boUseInclusiveMin;
        /// <summary>
        /// Set by text changes and cleared by the Value getter and setter; while false, the getter
        /// returns m_dValue without parsing.
        /// </summary>
        private bool m_boTextBoxStringIsDirty;
        private String m_sFormatStr;
        private double m_dMin;
        private double m_dMax;
        private double m_dIncrement;
        /// <summary>
        /// Cached number, updated by Value, TextChanged, Enter key, LostFocus and Leave.
        /// </summary>
        private double m_dValue;
        /// <summary>
        /// Gates the Value setter; set only at the end of Load.
        /// </summary>
        private bool m_boIsLoaded;
        private string m_sNullText;
        private double m_dNullValue;
        private bool m_boNullTextIsAllowed;
        private double m_dNullValueTolerance;
        /// <summary>
        /// Set in KeyDown for keys outside the allowed list and read and cleared by the next
        /// KeyPress.
        /// </summary>
        private bool m_boInvalidKeyHit;


        #endregion PrivateMembers
    }
}
