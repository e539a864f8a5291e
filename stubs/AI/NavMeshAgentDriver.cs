// Plain stand-in for the engine's crowd update (UnityEngine AI module): walks every running NavMeshAgent straight toward its destination, or to the off-mesh link that leads to it; the player loop calls StepAll after Update.
using System.Linq;

namespace UnityEngine.AI
{
    internal static class NavMeshAgentDriver
    {
        const float Arrived = 1e-3f;

        internal static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal static void StepAll(float dt)
        {
            foreach (NavMeshAgent agent in Object.FindAll<NavMeshAgent>(true).ToArray())
                if (Object.Alive(agent)) Step(agent, dt);
        }

        static void Step(NavMeshAgent agent, float dt)
        {
            agent.currentVelocity = Vector3.zero;
            if (!agent.isActiveAndEnabled) { agent.pathSet = false; agent.onLink = false; return; }
            Transform t = agent.transform;
            if (agent.onLink)
            {
                // On a link: the engine crosses it on its own only with autoTraverseOffMeshLink; otherwise the game moves the agent and calls CompleteOffMeshLink.
                if (!agent.autoTraverseOffMeshLink || dt <= 0f) return;
                Vector3 toEnd = agent.linkData.endPos - t.position;
                if (toEnd.magnitude <= agent.speed * dt) { t.position = agent.linkData.endPos; agent.onLink = false; }
                else t.position += toEnd.normalized * agent.speed * dt;
                return;
            }
            if (!agent.pathSet || agent.isStopped || !agent.updatePosition || dt <= 0f) return;

            // A destination on another baked face is reached through the link that joins the two faces: first its start.
            bool viaLink = NavMesh.LinkToward(t.position, agent.target, out Vector3 linkStart, out Vector3 linkEnd);
            Vector3 goal = viaLink ? linkStart : agent.target;
            float stopping = viaLink ? 0f : agent.stoppingDistance;
            Vector3 toTarget = Flat(goal - t.position);
            float distance = toTarget.magnitude;
            if (viaLink && distance <= 0.1f) { agent.onLink = true; agent.linkData = new OffMeshLinkData(linkStart, linkEnd); return; }
            if (distance <= Arrived) { agent.pathSet = false; return; }
            float travel = Mathf.Min(agent.speed * dt, distance - stopping);
            if (travel <= 0f) return;

            Vector3 direction = toTarget / distance;
            t.position += direction * travel;
            agent.currentVelocity = direction * (travel / dt);
            if (agent.updateRotation)
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(direction), agent.angularSpeed * dt);
            if (!viaLink && distance - travel <= Arrived) agent.pathSet = false;
        }
    }
}
