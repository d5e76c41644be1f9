/*
 * Holds one process-wide list of BaseValidator instances. Validators are added and removed through
 * the register methods, and ContainerValidator walks this list to find validators by where their
 * controls sit.
 */
namespace FenriNor.Forms.Validation
{
	internal class BaseValidatorManager
	{
		private static readonly BaseValidatorCollection _registeredBaseValidators = new BaseValidatorCollection();
		
		internal static BaseValidatorCollection GetRegisteredBaseValidators()
		{
			return _registeredBaseValidators;
		}
		internal static void RegisterBaseValidator(BaseValidator validator)
		{
			_registeredBaseValidators.Add(validator);
		}
		internal static void DeRegisterBaseValidator(BaseValidator validator)
		{
			_registeredBaseValidators.Remove(validator);
		}
	}
}
