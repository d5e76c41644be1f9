/*
 * Validates every registered validator proxy whose control sits inside a given container, either
 * as a direct child or at any depth below it, depending on the ValidationDepth. The static
 * IsValid, Validate and EnableValidators all walk the list from
 * ValidatorProxyManager.GetRegisteredValidatorProxys and filter it with IsParent. The instance
 * members pass the stored container and depth to those statics. Validate also runs each validator
 * and moves focus to the invalid control that comes first in flattened tab order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms.Validation
{
	[ToolboxBitmap(typeof(ContainerValidatorProxy),"ContainerValidator.ico")]
	public class ContainerValidatorProxy : Component, ISupportInitialize
	{
		#region Class Fields
		/// <summary>
		/// Read by the instance methods and the Enabled setter. EndInit rejects a null value
		/// outside the designer.
		/// </summary>
		private Control _containerToValidate;
		#endregion

		#region ISupportInitialize Members

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
			// In the designer the container may be left unset, but at run time initialisation
			// fails if no container has been assigned.
			if(!DesignMode && _containerToValidate == null)
			{
				throw new System.Exception("ContainerToValidate cannot be null.");
			}
		}

		#endregion
		#region Class Methods
      
		/// <summary>
		/// Checks whether all of the input controls contained within containerToValidate are valid.
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		/// <returns>True if the value in the control being validated is valid; otherwise, false.</returns>
		public static bool IsValid(Control containerToValidate)
		{
			return ContainerValidatorProxy.IsValid(containerToValidate, ValidationDepth.All);
		}

		/// <summary>
		/// Checks whether all of the input controls contained within containerToValidate are valid.
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		/// <param name="validationDepth">The depth of validation using the ValidationProxy enumeration.</param>
		/// <returns>True if the value in the control being validated is valid; otherwise, false.</returns>
		public static bool IsValid(Control containerToValidate, ValidationDepth validationDepth)
		{
			// No validator's Validate is called here. The loop returns false at the first in-scope
			// validator that is enabled and reports IsValid false. Disabled validators never fail
			// the check, and an empty registry yields true.
			foreach (ValidatorProxy validatorProxy in ValidatorProxyManager.GetRegisteredValidatorProxys())
			{
				if(IsParent(containerToValidate,validatorProxy.ControlToValidate,validationDepth) && validatorProxy.Enabled && !validatorProxy.IsValid)
				{ return false; }
			}
			return true;
		}

		/// <summary>
		/// Checks whether all of the input controls contained within containerToValidate are valid, and sets
		/// the focus of the form control that failed validation
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		public static void Validate(Control containerToValidate)
		{
			ContainerValidatorProxy.Validate(containerToValidate, ValidationDepth.All);
		}

		/// <summary>
		/// Checks whether all of the input controls contained within containerToValidate are valid, and sets
		/// the focus of the form control that failed validation
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		/// <param name="validationDepth">The depth of validation using the ValidationProxy enumeration.</param>
		public static void Validate(Control containerToValidate, ValidationDepth validationDepth)
		{
			// Holds the in-scope invalid validator with the lowest FlattenedTabIndex found so far.
			BaseValidator firstInvalidControl = null;
			Control controlToValidate = null;

			foreach (ValidatorProxy validatorProxy in ValidatorProxyManager.GetRegisteredValidatorProxys())
			{
				controlToValidate = validatorProxy.ControlToValidate;

				if(IsParent(containerToValidate,controlToValidate,validationDepth))
				{
					// When the focused control is data bound, its first binding is written back
					// before validating, so a value still being edited is what gets checked. Only
					// DataBindings[0] is pushed.
					if(controlToValidate.Focused && 
						controlToValidate.DataBindings.Count > 0 &&
						controlToValidate.DataBindings[0].IsBinding)
					{
						controlToValidate.DataBindings[0].WriteValue();
					}
						
					// Every in-scope validator is run, not only those up to the first failure, so
					// they all update their state in one pass.
					validatorProxy.Validate();
					if(validatorProxy.Enabled && !validatorProxy.IsValid)
					{
						// FlattenedTabIndex strings are parsed as decimals and compared as
						// numbers. For example, if "2.5" is held and a new validator has "3.1",
						// the test 2.5 > 3.1 is false, so the earlier one stays. On equal indices
						// the first one found is kept.
						if(firstInvalidControl == null 
							|| decimal.Parse(firstInvalidControl.FlattenedTabIndex) > decimal.Parse(validatorProxy.FirstInTabOrder.FlattenedTabIndex))
						{
							firstInvalidControl = validatorProxy.FirstInTabOrder;
						}
					}
				}
			}
      
			if(firstInvalidControl != null)
			{
				// Focus is moved only when neither the invalid control nor one of its direct
				// children already has it, so focus inside a composite input is not taken away.
				bool childControlFocused = false;
				
				foreach (Control childControl in firstInvalidControl.ControlToValidate.Controls)
				{
					if(childControl.Focused)
					{
						childControlFocused = childControl.Focused;
						break;
					}
				}

				if(!firstInvalidControl.ControlToValidate.Focused && !childControlFocused)
				{
					firstInvalidControl.ControlToValidate.Focus();
				}
			}
		}

		/// <summary>
		/// Enables and disables all of the validator controls contained within containerToValidate.
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		/// <param name="value">A flag that enables (true) or disables (false) all of the validator controls contained within ContainerToValidate.</param>
		/// <param name="validationDepth">The depth of validation using the ValidationProxy enumeration.</param>
		public static void EnableValidators(Control containerToValidate, bool value, ValidationDepth validationDepth)
		{
			// Sets Enabled on every validator in scope, using the same IsParent test as
			// validation.
			foreach (ValidatorProxy validatorProxy in ValidatorProxyManager.GetRegisteredValidatorProxys())
			{
				if(IsParent(containerToValidate,validatorProxy.ControlToValidate,validationDepth))
				{
					validatorProxy.Enabled = value;
				}
			}
		}

		#endregion
		#region Class Properties
		/// <summary>
		/// Gets or sets the control to validate.
		/// </summary>
		[
		TypeConverter(typeof(ContainerControlConverter)),
		Category("Behaviour"),
		DefaultValue(null),
		Description("Gets or sets the input control to validate.")
		] 
		public Control ContainerToValidate
		{
			get
			{
				return _containerToValidate;
			}
			set
			{
				_containerToValidate = value;
			}
		}

		private ValidationDepth _validationDepth = ValidationDepth.All;
		/// <summary>
		/// Gets or sets the level of validation applied to the ContainerToValidate using the <see cref="ValidationDepth"/> enumeration.
		/// </summary>
		[
		Category("Behavior"),
		Description("Gets or sets the level of validation applied to ContainerToValidate using the ValidationDepth enumeration."),
		DefaultValue(ValidationDepth.All)
		]
		public ValidationDepth ValidationDepth
		{
			get
			{
				return _validationDepth;
			}
			set
			{
				_validationDepth = value;
			}
		}

		private bool _isEnabled = true;
		/// <summary>
		/// Gets or sets a value indicating whether the ValidationShell is enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				// Validators are updated before the flag is stored. The getter returns only this
				// stored flag, which can differ from the validators' states if EnableValidators is
				// later called directly.
				EnableValidators(_containerToValidate,value,_validationDepth);
				_isEnabled = value;
			}
		}
		#endregion
		#region Class Constructors
		/// <summary>
		/// Initializes a new instance of the ContainerValidatorProxy class.
		/// </summary>
		public ContainerValidatorProxy()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContainerValidatorProxy class.
		/// </summary>
		/// <param name="containerToValidate">The <see cref="Control"/> to validate input for.</param>
		public ContainerValidatorProxy(Control containerToValidate)
		{
			this.ContainerToValidate = containerToValidate;
		}
		#endregion

		#region IsvalidOverride
		/// <summary>
		/// Checks whether all of the input controls contained within ContainerToValidate are valid.
		/// </summary>
		/// <returns>True if all of the input controls contained within ContainerToValidate are valid; otherwise, false.</returns>
		public bool IsValid()
		{ return ContainerValidatorProxy.IsValid(_containerToValidate,_validationDepth); }
		#endregion

		#region Validate Override
		/// <summary>
		/// Checks whether all of the input controls contained within ContainerToValidate are valid, and sets the focus of the form control that failed validation.
		/// </summary>
		public void Validate()
		{ ContainerValidatorProxy.Validate(_containerToValidate, _validationDepth); }
		#endregion

		/// <summary>
		/// With ContainerOnly, only the child's immediate Parent counts. Otherwise the walk starts at
		/// the child itself and climbs the Parent links, so a container also contains itself. For
		/// example, a TextBox in a GroupBox on a Form, tested against the Form, gives false for
		/// ContainerOnly and true for All.
		/// </summary>
		static private bool IsParent(Control parent,Control child,ValidationDepth validationDepth)
		{
			if(validationDepth == ValidationDepth.ContainerOnly)
			{
				return child.Parent == parent;
			}
			else
			{
				for(Control parentControl = child; parentControl != null; parentControl = parentControl.Parent)
				{
					if(parentControl == parent)
					{ return true; }
				}

				return false;
			}
		}
	}
}
