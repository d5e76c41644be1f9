/*
 * Ties a set of validators to one input control and shows an error icon next to a display control,
 * which defaults to the same control. Setting ControlToValidate hooks TextChanged and Validating,
 * so every text change runs all validators and a failing value cancels the focus change. Validate
 * shows or hides the indicator, a button beside the display control, and keeps the failing
 * validator lowest in tab order. Clicking the icon raises ErrorDetailsRequested so callers can
 * show ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace FenriNor.Forms.Validation
{
    /// <summary>
    /// Class that encapsulates a set of validators and maintains a reference to an associated control.
    /// </summary>
    public class ValidatorProxy : Component, ISupportInitialize
    {
        protected Control m_control;
        protected Control m_displayControl;
        /// <summary>
        /// The indicator is added to the display control's parent rather than to the control, so it
        /// can sit outside the control's bounds.
        /// </summary>
        protected ImageButton m_indicator;
        private readonly BaseValidatorCollection m_validators = new BaseValidatorCollection();
        private System.Drawing.Image m_icon;
        /// <summary>
        /// Holds the enabled failing validator with the smallest FlattenedTabIndex seen by
        /// Validate. Only a lower one replaces it, and it is never cleared.
        /// </summary>
        private BaseValidator firstInTabOrder;

        public BaseValidator FirstInTabOrder
        {
            get { return firstInTabOrder; }
        }

        /// <summary>
        /// Gets or sets the control to validate as well as visually mark.
        /// </summary>
        /// <returns>The control to validate as well as visually mark.</returns>
        public Control ControlToValidate
        {
            get { return m_control; }
            set
            {
                // The display control follows the validated control while none was set or while
                // both were the same; a display control chosen separately stays. This runs before
                // m_control changes, so the check compares against the old control.
                if (m_displayControl == null || (m_control != null && (object)m_control == (object)m_displayControl))
                    ControlToDisplay = value;

                if (m_control != null)
                {
                    // The old handlers are removed first, so a control that was swapped out stops
                    // triggering this proxy.
                    m_control.Validating -= Control_Validating;
                    m_control.TextChanged -= Control_ValueChanged;
                }

                m_control = value;

                if (m_control != null)
                {
                    m_control.Validating += Control_Validating;
                    // TextChanged validates on every edit, so the icon updates as the user types.
                    m_control.TextChanged += Control_ValueChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the control where the ValidatorProxy should display its icon.
        /// </summary>
        /// <value>The control where the ValidatorProxy should display its icon.</value>
        public Control ControlToDisplay
        {
            get { return m_displayControl; }
            set
            {
                if (m_displayControl != null)
                {
                    m_displayControl.Layout -= m_control_Layout;
                    // Taking the indicator off its old parent keeps it from showing next to a
                    // control this proxy no longer tracks.
                    if (m_indicator.Parent != null)
                        m_indicator.Parent.Controls.Remove(m_indicator);
                }

                m_displayControl = value;

                if (m_displayControl != null)
                {
                    m_displayControl.Layout += new LayoutEventHandler(m_control_Layout);
                    // The new display control must already have a Parent, because the indicator is
                    // added there; BringToFront keeps the icon above overlapping siblings. While
                    // initializing, the control may not be placed yet, so EndInit adds it.
                    if (!m_initializing)
                    {
                        m_displayControl.Parent.Controls.Add(m_indicator);
                        m_indicator.BringToFront();
                    }
                }
            }
        }

        private void m_control_Layout(object sender, LayoutEventArgs e)
        {
            // Example: a control with Right 200 and Top 40 puts the icon at (215, 40).
            m_indicator.Location = new Point(m_displayControl.Right + 15, m_displayControl.Top);
        }

        /// <summary>
        /// Gets or sets the icon to display on error.
        /// </summary>
        /// <value>The icon to display on error.</value>
        public Image Icon
        {
            get { return m_icon; }
            set
            {
                m_icon = value;
                if (m_icon != null)
                {
                    m_indicator.Image = m_icon;
                    // The button is sized to the image, so StretchImage draws the image at its own
                    // size.
                    m_indicator.Size = m_icon.Size;
                    ((ISupportInitialize)m_indicator).EndInit();
                }
            }
        }

        /// <summary>
        /// Encapsulates the validators in charge of determining whether the ControlToValidate contains a valid entry according to the rule implemented by the validator.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.IList"></see> of validators left to determine whether the associated ControlToValidate is valid or invalid.</returns>
        public BaseValidatorCollection Validators
        {
            get
            {
                return m_validators;
            }
        }

        /// <summary>
        /// Indicates whether all of the validators associated to the ValidatorProxy are valid.
        /// </summary>
        /// <returns>true if all the validators associated to the ValidatorProxy are valid; otherwise false.</returns>
        public bool IsValid
        {
            get
            {
                // An empty validator list counts as valid.
                foreach (BaseValidator validator in m_validators)
                {
                    if (!validator.IsValid)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Indicates whether the validators set contained in the ValidatorProxy is enabled or not.
        /// </summary>
        /// <value>Enabled if all of the validators are enabled.</value>
        public bool Enabled
        {
            get
            {
                // All validators must be enabled, and an empty list counts as enabled.
                foreach (BaseValidator validator in m_validators)
                {
                    if (!validator.Enabled)
                        return false;
                }
                return true;
            }
            set
            {
                foreach (BaseValidator validator in m_validators)
                {
                    validator.Enabled = value;
                }
                // Disabling hides the icon at once; enabling leaves it unchanged until the next
                // Validate.
                if (!value)
                    UpdateIndicator(false);
            }
        }

        /// <summary>
        /// Gets a string containing all of the associated errors from the validators that failed.
        /// </summary>
        /// <returns>A string containing the concatenated error messages from each failed validator.</returns>
        public string ErrorMessage
        {
            get
            {
                StringBuilder result = new StringBuilder();
                foreach (BaseValidator validator in m_validators)
                {
                    // Each failing validator adds its message on its own line; with no failures
                    // the result is empty.
                    if (!validator.IsValid)
                        result.AppendLine(validator.ErrorMessage);
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Initializes a new instance of the ValidatorProxy class.
        /// </summary>
        public ValidatorProxy()
        {
            // The proxy registers with ValidatorProxyManager here and deregisters in Dispose.
            ValidatorProxyManager.RegisterValidatorProxy(this);

            m_indicator = new ImageButton();
            m_indicator.Visible = false;
            m_indicator.SizeMode = ImageButtonSizeMode.StretchImage;
            m_indicator.Click += new EventHandler(Indicator_Click);
            // Loads the error icon embedded in the ErrorProvider type; the Icon setter then sizes
            // the indicator and fills it with this image. Mono keeps that icon as errorProvider.ico.
            Icon = (Type.GetType("Mono.Runtime") == null ? new Icon(typeof(ErrorProvider), "Error.ico")
                : new Icon(typeof(ErrorProvider).Assembly.GetManifestResourceStream("errorProvider.ico"))).ToBitmap();
        }

        protected void Control_ValueChanged(object sender, EventArgs e)
        {
            Validate();
        }

        protected void Control_Validating(object sender, CancelEventArgs e)
        {
            bool isValid = Validate();
            // Cancelling keeps focus on the control until its value passes.
            e.Cancel = !isValid;
        }

        /// <summary>
        /// Validates all validators contained in the proxy.
        /// </summary>
        /// <returns>True if all validators are valid.</returns>
        public bool Validate()
        {
            // Every validator runs, with no early exit, so each one updates its own IsValid. The
            // result is true only if all of them report valid, disabled ones included, but only
            // enabled ones can become firstInTabOrder.
            bool isValid = true;
            foreach (BaseValidator validator in m_validators)
            {
                validator.Validate();
                isValid = isValid && validator.IsValid;
                if (validator.Enabled && !validator.IsValid)
                {
                    // FlattenedTabIndex is compared as a decimal number: "2.1" beats "10.3"
                    // because 2.1 is smaller.
                    if (firstInTabOrder == null || Decimal.Parse(firstInTabOrder.FlattenedTabIndex) > Decimal.Parse(validator.FlattenedTabIndex))
                    {
                        firstInTabOrder = validator;
                    }
                }
            }
            // UpdateIndicator is virtual, so a subclass decides where the icon goes.
            UpdateIndicator(!isValid);
            return isValid;
        }

        /// <summary>
        /// Follows the same walk as Validate, but each validator checks the given text, which is
        /// how grid cell values are checked.
        /// </summary>
        public bool Validate(string value)
        {
            bool isValid = true;
            foreach (BaseValidator validator in m_validators)
            {
                validator.Validate(value);
                isValid = isValid && validator.IsValid;
                if (validator.Enabled && !validator.IsValid)
                {
                    if (firstInTabOrder == null || Decimal.Parse(firstInTabOrder.FlattenedTabIndex) > Decimal.Parse(validator.FlattenedTabIndex))
                    {
                        firstInTabOrder = validator;
                    }
                }
            }
            UpdateIndicator(!isValid);
            return isValid;
        }

        /// <summary>
        /// Updates the indicator icon on the UI.
        /// </summary>
        /// <param name="visible">Whether the indicator is valid.</param>
        public virtual void UpdateIndicator(bool visible)
        {
            m_indicator.Visible = visible;
            // The display control must be set before the icon is shown, since the icon is placed
            // 15 pixels to its right, as in the Layout handler.
            if (m_indicator.Visible)
                m_indicator.Location = new Point(m_displayControl.Right + 15, m_displayControl.Top);
        }

        protected void Indicator_Click(object sender, EventArgs e)
        {
            // Nothing happens when no handler is attached.
            if (ErrorDetailsRequested != null)
                ErrorDetailsRequested(this, e);
        }

        public event EventHandler ErrorDetailsRequested;

        protected override void Dispose(bool disposing)
        {
            try
            {
                ValidatorProxyManager.DeRegisterValidatorProxy(this);

                // Setting ControlToValidate to null unhooks the control's events, so the control
                // no longer calls into this proxy. A finalizer leaves the controls alone, since
                // they may already be finalized themselves.
                if (disposing)
                {
                    ControlToValidate = null;
                    // A display control chosen separately is not released by the line above.
                    ControlToDisplay = null;

                    m_indicator = null;
                }

                base.Dispose(disposing);
            }
            catch (ObjectDisposedException)
            {
                // Do not worry about this, when you resign as a form's owner, it will dispose of you.
            }
        }

        bool m_initializing;
        void ISupportInitialize.BeginInit()
        {
            m_initializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            m_initializing = false;
            ControlToDisplay = m_displayControl;
        }
    }
}
