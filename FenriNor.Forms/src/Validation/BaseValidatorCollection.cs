/*
 * The validators of one ValidatorProxy, and the process-wide list kept by BaseValidatorManager. It
 * is an IList, so markup adds validators under <ValidatorProxy.Validators>.
 */
using System.Collections.ObjectModel;

namespace FenriNor.Forms.Validation
{
	public class BaseValidatorCollection : Collection<BaseValidator>
	{
	}
}
