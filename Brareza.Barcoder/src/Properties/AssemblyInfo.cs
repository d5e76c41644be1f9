/*
 * Assembly-level attributes of the client. The Guid names the single-instance mutex that
 * SingleGlobalInstance creates; COM sees only the types marked ComVisible themselves (ProgramHost
 * and its two dispatch interfaces); the default namespace lets Reflector find the
 * Brareza.Barcoder.Properties.Resources strings that screens name by key alone.
 */
using System.Runtime.InteropServices;
using FenriNor;

[assembly: ComVisible(false)]
[assembly: Guid("bc01685c-5c94-4671-853a-32e3516984ea")]
[assembly: AssemblyDefaultNamespace("Brareza.Barcoder")]
