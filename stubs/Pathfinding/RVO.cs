// Stand-in for the A* Pathfinding Project's local avoidance (3.x: RVOSimulator, Simulator, IAgent, ObstacleVertex): plain, each
// agent moves at the velocity it asks for, less what would take it closer than their radii to a neighbour (on the ground plane).
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.RVO;

public class RVOSimulator : MonoBehaviour {
	Simulator simulator = new Simulator();

	public Simulator GetSimulator() {
		return simulator;
	}

	void Update() {
		simulator.Update(Time.deltaTime);
	}
}

namespace Pathfinding.RVO {
	public interface IAgent {
		float Height { get; set; }
		Vector3 Position { get; set; }
		Vector3 InterpolatedPosition { get; }
		float Radius { get; set; }
		float MaxSpeed { get; set; }
		Vector3 DesiredVelocity { get; set; }
		int MaxNeighbours { get; set; }
		float NeighbourDist { get; set; }
		float AgentTimeHorizon { get; set; }
		bool Locked { get; set; }
		List<ObstacleVertex> NeighbourObstacles { get; }
	}

	public class ObstacleVertex {
		public Vector3 position;
		public ObstacleVertex next;
	}

	public class Simulator {
		List<IAgent> agents = new List<IAgent>();

		public IAgent AddAgent(Vector3 position) {
			var agent = new Agent();
			agent.Position = position;
			agents.Add(agent);
			return agent;
		}

		public IAgent AddAgent(IAgent agent) {
			agents.Add(agent);
			return agent;
		}

		public void RemoveAgent(IAgent agent) {
			agents.Remove(agent);
		}

		// A neighbour is one whose edge is within the agent's NeighbourDist. Each of a pair may close half the gap between
		// their edges in a step, so two apart stay apart, and two too close are pushed apart (at most at MaxSpeed).
		public void Update(float deltaTime) {
			if (deltaTime <= 0) {
				return;
			}
			var velocities = new List<Vector3>();
			for (int i = 0; i < agents.Count; i++) {
				Vector3 v = agents[i].DesiredVelocity;
				for (int j = 0; j < agents.Count; j++) {
					v -= Excess(i, j, v, deltaTime);
				}
				// what was taken out for one neighbour may take it closer to another than standing would: then it stands
				for (int j = 0; j < agents.Count; j++) {
					if (Excess(i, j, v, deltaTime).sqrMagnitude > Excess(i, j, Vector3.zero, deltaTime).sqrMagnitude) {
						v = Vector3.zero;
					}
				}
				if (v.magnitude > agents[i].MaxSpeed) {
					v = v.normalized * agents[i].MaxSpeed;
				}
				velocities.Add(v);
			}
			for (int i = 0; i < agents.Count; i++) {
				if (!agents[i].Locked) {
					agents[i].Position += velocities[i] * deltaTime;
				}
			}
		}

		// The part of agent i's velocity v that takes it towards neighbour j faster than its half of their gap allows.
		Vector3 Excess(int i, int j, Vector3 v, float deltaTime) {
			Vector3 d = agents[j].Position - agents[i].Position;
			d.y = 0;
			float gap = d.magnitude - agents[i].Radius - agents[j].Radius;
			if (j == i || gap > agents[i].NeighbourDist) {
				return Vector3.zero;
			}
			// two on one spot part along x
			Vector3 toOther = d.magnitude > 0 ? d / d.magnitude : (j > i ? Vector3.right : -Vector3.right);
			float closing = Vector3.Dot(v, toOther) - gap / 2 / deltaTime;
			return closing > 0 ? toOther * closing : Vector3.zero;
		}

		class Agent : IAgent {
			public float Height { get; set; }
			public Vector3 Position { get; set; }
			public Vector3 InterpolatedPosition { get { return Position; } }
			public float Radius { get; set; }
			public float MaxSpeed { get; set; }
			public Vector3 DesiredVelocity { get; set; }
			public int MaxNeighbours { get; set; }
			public float NeighbourDist { get; set; }
			public float AgentTimeHorizon { get; set; }
			public bool Locked { get; set; }
			public List<ObstacleVertex> NeighbourObstacles { get; } = new List<ObstacleVertex>();
		}
	}
}
