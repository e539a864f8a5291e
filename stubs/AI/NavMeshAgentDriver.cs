// Plain stand-in for the engine's crowd update (UnityEngine AI module): walks every running NavMeshAgent straight toward its destination; the player loop calls StepAll after Update.
using System.Linq;

namespace UnityEngine.AI
{
    internal static class NavMeshAgentDriver
    {
        const float Arrived = 1e-3f;

        internal static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal static void StepAll(float dt)
        {
            foreach (GameObject go in PlayerLoop.AllObjects())
                foreach (NavMeshAgent agent in go.components.OfType<NavMeshAgent>().ToArray())
                    if (Object.Alive(agent)) Step(agent, dt);
        }

        static void Step(NavMeshAgent agent, float dt)
        {
            agent.currentVelocity = Vector3.zero;
            if (!agent.isActiveAndEnabled) { agent.pathSet = false; return; }
            if (!agent.pathSet || agent.isStopped || !agent.updatePosition || dt <= 0f) return;

            Transform t = agent.transform;
            Vector3 toTarget = Flat(agent.target - t.position);
            float distance = toTarget.magnitude;
            if (distance <= Arrived) { agent.pathSet = false; return; }
            float travel = Mathf.Min(agent.speed * dt, distance - agent.stoppingDistance);
            if (travel <= 0f) return;

            Vector3 direction = toTarget / distance;
            t.position += direction * travel;
            agent.currentVelocity = direction * (travel / dt);
            if (agent.updateRotation)
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(direction), agent.angularSpeed * dt);
            if (distance - travel <= Arrived) agent.pathSet = false;
        }
    }
}
