/*
 * Keeps one process-wide collection of validator proxies: registering adds to it, deregistering
 * removes from it, and the getter returns that same instance rather than a copy.
 */
using System.Collections.Generic;

namespace FenriNor.Forms.Validation
{
  internal class ValidatorProxyManager
  {
    static readonly ValidatorProxyCollection _registeredValidatorProxys = new ValidatorProxyCollection();

    internal static ValidatorProxyCollection GetRegisteredValidatorProxys()
    {
      return _registeredValidatorProxys;
    }

    internal static void RegisterValidatorProxy(ValidatorProxy validator)
    {
      _registeredValidatorProxys.Add(validator);
    }

    internal static void DeRegisterValidatorProxy(ValidatorProxy validator)
    {
      _registeredValidatorProxys.Remove(validator);
    }
  }
}
