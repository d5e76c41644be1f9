/*
 * Validates groups of fields by their place in the control tree. Every registered BaseValidator
 * whose ControlToValidate lies inside a given container is checked, validated or enabled together.
 * The static methods take the container and depth explicitly, while the instance members apply
 * ContainerToValidate and ValidationDepth. IsParent decides membership, either by direct parent
 * only or by walking all ancestors. Every pass walks the shared list from BaseValidatorManager, so
 * a validator is seen only if it is registered there.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenriNor.Forms.Validation
{
	/// <summary>
	/// Validation component which is usefull when you require validation to be applied only
	/// to a portion of the controls on a page, such as when you have two group boxes - one
	/// with new user details, and one with existing user details.
	/// </summary>
	/// <example>
	/// Unified Modeling Language (UML) of the ContainerValidator class.
	/// <code lang="Any"> 
	///     _+________________________________+
	///      |                                |
	///      |       ContainerValidator       |
	///      |                                |
	///      |--------------------------------|
	///      |                                |
	///      |                                |
	///      |                                |
	///      |                                |
	///      |                                |
	///      |                                |
	///      |                                |
	///      |--------------------------------|
	///      |ContainerToValidate: Container  |
	///      |ValidationDepth: Depth          |
	///      |--------------------------------|
	///      |Enabled: (true|false)           |
	///      |IsValid(): boolean              |
	///      |Validate(): void                |
	///      |--------------------------------|
	///      |                                |
	///      |--------------------------------|
	///     ^|                                |
	///     -|System.ComponentModel.Component |
	///      |--------------------------------|
	/// </code>
	/// </example>
	#region Code Region ContainerValidator component definition
	[ToolboxBitmap(typeof(ContainerValidator), "ContainerValidator.ico")]
	public class ContainerValidator : Component, ISupportInitialize
	{
		#region Code Region Constructors
		/// <summary>
		/// Leaves ContainerToValidate null; when initialized through ISupportInitialize outside the
		/// designer, a container must be set before EndInit or it throws.
		/// </summary>
		public ContainerValidator()
		{
		}

		/// <summary>
		/// Stores the container without any check; ValidationDepth keeps its default of All.
		/// </summary>
		public ContainerValidator(Control containerToValidate)
		{
			ContainerToValidate = containerToValidate;
		}
		#endregion
		
		/// <summary>
		/// While null, instance calls under ValidationDepth.All match no validators, so IsValid
		/// returns true and Validate does nothing.
		/// </summary>
		private Control _containerToValidate;	
		/// <summary>
		/// Only remembers the last value given to Enabled; it does not reflect validators enabled
		/// or disabled elsewhere.
		/// </summary>
		private bool _isEnabled = true;
		/// <summary>
		/// All means any ancestor counts, not just the direct parent.
		/// </summary>
		private ValidationDepth _validationDepth = ValidationDepth.All;
		
		/// <summary>
		/// Nothing is prepared at the start of initialization; the only check happens in EndInit.
		/// </summary>
		void ISupportInitialize.BeginInit() { }

		/// <summary>
		/// Design time is exempt, so the component can sit on a form before its container is
		/// chosen.
		/// </summary>
		void ISupportInitialize.EndInit()
		{
			// If not in design mode...
			if (!DesignMode)
			{
				// If no control has been associated.
				if (_containerToValidate == null)
				{
					// Raised at the end of initialization at run time when no container was ever
					// assigned.
					throw new Exception("ContainerToValidate cannot be null.");
				}
			}
		}

		/// <summary>
		/// Conditional check to determin if all validators with a container
		/// equal to the passed-in one are valid.
		/// </summary>
		/// <param name="containerToValidate">
		/// <b>Control</b> that is the container of the valiators to check.
		/// </param>
		/// <returns>
		/// <p><b>true</b> if all validators with their <see cref="BaseValidator.Container"/>
		///  property set to the passed in container are valid.</p>
		/// <p><b>false</b> if any validators with their <see cref="BaseValidator.Container"/>
		/// property set to the passed in container are not valid.</p>
		/// </returns>
		/// <remarks>This method will use a ValidationDepth of All.</remarks>
		#region Code Region IsValid implementations
		public static bool IsValid(Control containerToValidate)
		{
			// Shortcut that always checks every nesting level.
			return IsValid(containerToValidate, ValidationDepth.All);
		}

		/// <summary>
		/// Conditional check to determin if all validators with a container
		/// equal to the passed-in one are valid.
		/// </summary>
		/// <param name="containerToValidate">
		/// <b>Control</b> that is the container of the valiators to check.
		/// </param>
		/// <param name="validationDepth">
		/// <b>ValidationDepth</b> to use for validation.
		/// </param>
		/// <returns>
		/// <p><b>true</b> if all validators with their <see cref="BaseValidator.Container"/>
		///  property set to the passed in container are valid.</p>
		/// <p><b>false</b> if any validators with their <see cref="BaseValidator.Container"/>
		/// property set to the passed in container are not valid.</p>
		/// </returns>
		/// <remarks>
		/// <p>If the value of validationDepth is <b>ValidationDepth.All</b>, then all nested controls
		/// will be iterated.</p>
		/// <p>If the value of validationDepth is <b>ValidationDepth.ContainerOnly</b>, then only the controls
		/// directly contained by the container will be iterated.</p> 
		/// </remarks>
		public static bool IsValid(Control containerToValidate, ValidationDepth validationDepth)
		{
			// Iterate through all registered validators in the
			// ValidatorManager...
			foreach (BaseValidator innerValidator in BaseValidatorManager.GetRegisteredBaseValidators())
			{
				// If the inner container (or the control being
				// validated by innerValidator's) container is 
				// equal to the outer container...
				if (IsParent(containerToValidate, innerValidator.ControlToValidate, validationDepth))
					// If the validator is enabled...
					if (innerValidator.Enabled)
						// If the validator is not valid...
						if (!innerValidator.IsValid)
							// ... then return false.
							return false;					
			}
			// The validators are valid, so ... return true.
			return true;
		}
		#endregion
		
		/// <summary>
		/// Validates all validators with a container equal to the
		/// passed-in one, and updates the validator error messages.
		/// </summary>
		/// <param name="containerToValidate">
		/// <b>Control</b> that is the container of the valiators to check.
		/// </param>
		/// <remarks>This method will use a ValidationDepth of All.</remarks>
		#region Code Region Validate implementations
		public static void Validate(Control containerToValidate)
		{
			// Uses ValidationDepth.All, whatever an instance's ValidationDepth is.
			Validate(containerToValidate, ValidationDepth.All);
		}
		/// <summary>
		/// Validates all validators with a container equal to the
		/// passed-in one, and updates the validator error messages.
		/// </summary>
		/// <param name="containerToValidate">
		/// <b>Control</b> that is the container of the valiators to check.
		/// </param>
		/// <param name="validationDepth">
		/// <b>ValidationDepth</b> to use for validation.
		/// </param>
		/// <remarks>
		/// <p>If the value of validationDepth is <b>ValidationDepth.All</b>, then all nested controls
		/// will be iterated.</p>
		/// <p>If the value of validationDepth is <b>ValidationDepth.ContainerOnly</b>, then only the controls
		/// directly contained by the container will be iterated.</p> 
		/// </remarks>
		public static void Validate(Control containerToValidate, ValidationDepth validationDepth)
		{
			// Loop and validate all validators that are contained in the container...
			BaseValidator firstInvalidControal = null;
			// Every registered validator is visited, even after a failure, so all matching
			// validators are validated in one pass. Among enabled failures, the one with the
			// smallest FlattenedTabIndex, parsed as a decimal, wins: with failures at "2.1" and
			// then "1.5", the second replaces the first because 1.5 < 2.1. Focus is set each time
			// a failure is seen, so after the loop it rests on the winner. FlattenedTabIndex must
			// therefore hold decimal text, or Decimal.Parse throws.
			foreach (BaseValidator innerValidator in BaseValidatorManager.GetRegisteredBaseValidators())
			{
				// If the inner container (or the control being
				// validated by innerValidator's) container is 
				// equal to the outer container...
				if (IsParent(containerToValidate, innerValidator.ControlToValidate, validationDepth))
				{
					// Runs for every matching validator whether or not it is enabled; Enabled only
					// decides whether the result is counted below.
					innerValidator.Validate();

					// If the validator is enabled...
					if (innerValidator.Enabled)
						// If the validator is not valid...
						if (!innerValidator.IsValid)
						{
							// If this is the first invalid
							// validator found...
							if (firstInvalidControal == null || Decimal.Parse(firstInvalidControal.FlattenedTabIndex) > Decimal.Parse(innerValidator.FlattenedTabIndex))
							{
								// Store a reference to it, so
								// that focus can be set after
								// the loop.
								firstInvalidControal = innerValidator;
							}
							// Focus on the first invalid validator that
							// was found while looking.
							if(firstInvalidControal != null)
								firstInvalidControal.ControlToValidate.Focus();
						}
				}
			}
		}
		#endregion

		/// <summary>
		/// Enabled/Disables all the validators which have their Container properties
		/// set to the passed-in container control.
		/// </summary>
		/// <param name="containerToValidate">
		/// <b>Control</b> that is the container of the valiators to check.
		/// </param>
		/// <param name="value">
		/// <b>Boolean</b> value which determines if the validators will be enabled
		/// (true) or disabled (false).
		/// </param>
		/// <param name="validationDepth">
		/// <b>ValidationDepth</b> to use for validation.
		/// </param>
		/// <remarks>
		/// <p>If the value of validationDepth is <b>ValidationDepth.All</b>, then all nested controls
		/// will be iterated.</p>
		/// <p>If the value of validationDepth is <b>ValidationDepth.ContainerOnly</b>, then only the controls
		/// directly contained by the container will be iterated.</p> 
		/// </remarks>
		#region Code Region EnableValidators implementation
		public static void EnableValidators(Control containerToValidate, bool value, ValidationDepth validationDepth)
		{
			// Uses the same IsParent rule as validation. The enabled state of each matching
			// validator is overwritten with value, while validators outside the container keep
			// theirs.
			foreach (BaseValidator innerValidator in BaseValidatorManager.GetRegisteredBaseValidators())
			{
				// If the inner container (or the control being
				// validated by innerValidator's) container is 
				// equal to the outer container...
				if (IsParent(containerToValidate, innerValidator.ControlToValidate, validationDepth))
					// Enable/Disable the validator.
					innerValidator.Enabled = value;
			}
		}
		#endregion

		#region Code Region ContainerValidator Public Properties
		/// <summary>
		/// The converter limits designer choices to container-like controls; code can still assign
		/// any Control, including null.
		/// </summary>
		[Category("Behaviour")]
		[Description("Gets or sets the input control to validate.")]
		[TypeConverter(typeof(ContainerControlConverter))]
		[DefaultValue(null)]
		public Control ContainerToValidate
		{
			get { return _containerToValidate; }
			set { _containerToValidate = value; }
		}
		/// <summary>
		/// Changing the depth only affects later instance calls; nothing is revalidated or
		/// re-enabled when it changes.
		/// </summary>
		[Description("Gets or sets the level of validation applied to ContainerToValidate using the ValidationDepth enumeration.")]
		[Category("Behavior")]
		[DefaultValue(ValidationDepth.All)]
		public ValidationDepth ValidationDepth
		{
			get { return _validationDepth; }
			set { _validationDepth = value; }
		}
		#endregion
		
		/// <summary>
		/// Reading returns the remembered flag, and writing pushes the value to every validator
		/// that matches at that moment.
		/// </summary>
		public bool Enabled
		{
			get { return _isEnabled; }
			set
			{
				// Validators are switched before the flag is stored, using the current container
				// and depth. Validators that come into the container later are not updated.
				EnableValidators(_containerToValidate, value, _validationDepth);
				_isEnabled = value;
			}
		}

		/// <summary>
		/// Determines whether the container is valid based on the validators which
		/// have their <see cref="BaseValidator.Container"/> property set to the value
		/// of the Container property.
		/// </summary>
		public bool IsValid()
		{
			// Reads each matching validator's IsValid without calling its Validate. It stops at
			// the first enabled one that fails, and disabled validators never fail the check.
			return IsValid(_containerToValidate, _validationDepth);
		}

		/// <summary>
		/// Determines whether the container is invalid based on the validators which
		/// have their <see cref="BaseValidator.Container"/> property set to the value
		/// of the Container property.
		/// </summary>
		public void Validate()
		{
			// Validates and moves focus using this instance's container and depth.
			Validate(_containerToValidate, _validationDepth);
		}
		
		#region Code Region Centralized ContainerToValidate verification
		/// <summary>
		/// A centralized method of determining whether or not a specified
		/// container control is the parent of another control by using a
		/// particluar <see cref="ValidationDepth"/>.
		/// <remarks>
		/// If validation depth is equal to <b>ValidationDepth.ContainerOnly</b>, then
		/// only matched are returned when the <see cref="Control.Parent"/> property
		/// of the child is equal to the parent.  If validation depth is equal to
		/// <b>ValidationDepth.All</b> then any control which is contained inside the
		/// parent control will be returned as being a match.
		/// </remarks>
		/// </summary>
		/// <param name="parent">
		/// The <see cref="Control"/> to check as the container control.
		/// </param>
		/// <param name="child">
		/// The <see cref="Control"/> to check as the input control.
		/// </param>
		/// <param name="validationDepth">
		/// The depth of the validation to use during checking.
		/// </param>
		/// <returns>
		/// <b>True</b> if depending on the value of the <see cref="ValidationDepth"/>
		/// parameter, the controls exist as parent and child.
		/// </returns>
		private static bool IsParent(Control parent, Control child, ValidationDepth validationDepth)
		{
			// If further testing is NOT required...
			if (validationDepth == ValidationDepth.ContainerOnly)
				// Return whether or not the input control's
				// parent is the container control.
				return (child.Parent == parent);
			else
			// Type = ValidationDepth.All
			{
				// Loop through all parents...
				for (Control tmpContainer = child; tmpContainer != null; tmpContainer = tmpContainer.Parent)
				{
					// If the container is the same as the passed in container,
					// and depth says to check deeper...
					if (tmpContainer == parent)
						// Return true.
						return true;
				}
				// Reached after walking past the top-level control. The walk starts at the child
				// itself, so a child equal to parent also counts as contained. Under
				// ContainerOnly, only the direct parent is compared, so a parentless child matches
				// a null container there.
				return false;
			}
		}
		#endregion
	}
	#endregion
}
