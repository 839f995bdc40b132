// Stand-in for the A* Pathfinding Project's local avoidance (3.x: RVOSimulator, Simulator, IAgent, ObstacleVertex): plain, each agent moves at the velocity it asks for.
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

		public void Update(float deltaTime) {
			foreach (var agent in agents) {
				if (!agent.Locked) {
					agent.Position += agent.DesiredVelocity * deltaTime;
				}
			}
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
