/// <summary>
/// Turns script commands named by their first token into deferred transform actions. Operand
/// variables are prefetched once while parsing, and the closure registered through source.def reads
/// their current values each time it runs. A command name that matches none of the three checks
/// registers nothing.
/// </summary>
public class LogicAddonTransform : ILogicAddon {
    public void init() {
    }

    public void parse(LogicItem source, string[] vars) {
        if ("transform.random-position".Equals(vars[0])) {
            Variable min = Variable.prefetch(vars[2]);
            Variable max = Variable.prefetch(vars[3]);
            Variable target = Variable.prefetch(vars[1]);
            source.def(delegate() {
                UnityEngine.Vector3 insideUnitSphere = UnityEngine.Random.insideUnitSphere;
                // The unit-sphere point is scaled by min plus a random share of (max - min). For
                // example, min 2, max 4 and a random value of 0.5 give a factor of 3, so the local
                // position lies within 3 units of the parent.
                insideUnitSphere = insideUnitSphere * min.asFloat() + insideUnitSphere * (max.asFloat() - min.asFloat()) * RandomManager.enginerandom();
                target.asTransform().localPosition = insideUnitSphere;
            });
            return;
        }
        if ("transform.sendmesg".Equals(vars[0])) {
            Variable target = Variable.prefetch(vars[1]);
            Variable message = Variable.prefetch(vars[2]);
            Variable argument = Variable.prefetch(vars, 3);
            source.def(delegate() {
                target.asTransform().SendMessage(message.asString(), argument.asString());
            });
            return;
        }
        if ("transform.setactive".Equals(vars[0])) {
            Variable target = Variable.prefetch(vars[1]);
            Variable active = Variable.prefetch(vars[2]);
            source.def(delegate() {
                UnityEngine.Transform transform = target.asTransform();
                // Unity's object-to-bool test is false for a missing or destroyed transform, so
                // that case logs a warning instead of throwing.
                if (transform) {
                    transform.gameObject.SetActive(active.asBool());
                    return;
                }
                LogicItem.Warning("transform " + target.asString() + " not found!");
            });
            return;
        }
    }
}
