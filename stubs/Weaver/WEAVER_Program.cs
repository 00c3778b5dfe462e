// Stand-in for FishNet's code generation: a post-compile step that puts the observers check
// (RpcGuard.SkipObserversRpc) at the start of each [ObserversRpc] method of the built assembly
// named by its argument. A method that already starts with the check is left alone, so an
// incremental build does not add it a second time.
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

using ModuleDefinition module = ModuleDefinition.ReadModule(args[0], new ReaderParameters { ReadWrite = true });
TypeReference networkBehaviour = module.GetTypeReferences().First(t => t.FullName == "FishNet.Object.NetworkBehaviour");
MethodReference guard = new MethodReference("SkipObserversRpc", module.TypeSystem.Boolean, new TypeReference("FishNet.CodeGenerating", "RpcGuard", module, networkBehaviour.Scope));
guard.Parameters.Add(new ParameterDefinition(networkBehaviour));
guard.Parameters.Add(new ParameterDefinition(module.TypeSystem.Boolean));
bool changed = false;
foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody)) {
    CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "FishNet.Object.ObserversRpcAttribute");
    Collection<Instruction> il = method.Body.Instructions;
    if (rpc == null || (il.Count > 2 && il[2].Operand is MethodReference called && called.FullName == guard.FullName))
        continue;
    bool excludeOwner = rpc.Properties.Any(p => p.Name == "ExcludeOwner" && (bool)p.Argument.Value);
    ILProcessor processor = method.Body.GetILProcessor();
    Instruction first = il[0];
    processor.InsertBefore(first, processor.Create(OpCodes.Ldarg_0));
    processor.InsertBefore(first, processor.Create(excludeOwner ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0));
    processor.InsertBefore(first, processor.Create(OpCodes.Call, guard));
    processor.InsertBefore(first, processor.Create(OpCodes.Brfalse, first));
    processor.InsertBefore(first, processor.Create(OpCodes.Ret));
    changed = true;
}
if (changed)
    module.Write();
