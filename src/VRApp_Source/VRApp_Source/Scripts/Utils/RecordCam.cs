/*
 * Moves a recording camera relative to the first unfrozen robot on every Update. Following parents
 * the camera to that robot's biggest rigidbody, or unparents it when there is none. Look-at aims
 * the camera at the robot's visual center. Orbiting overrides both modes and circles the robot
 * around world up, or circles the active player when no robot is unfrozen.
 */
using UnityEngine;


namespace Lorbetor
{
	public class RecordCam : MonoBehaviour {
		public Camera cam_desktop;
		
		public Camera cam_vr;
		
		public bool isFollowing;
		
		public bool isLookAt;
		
		public bool isOrbiting;
		
		public int orbitSpeed = 5;
		
		public int orbitDistance = 10;

		public int orbitLerp = 20;

		public int fov = 60;

		
		private void Update(){
			

			if (isFollowing && !isOrbiting){
				
				if (RobotManager.I.unfrozenRobots.Count > 0)
				{
					Rigidbody biggestRB = RobotManager.I.unfrozenRobots[0].FindBiggestRigidbody();
					transform.SetParent(biggestRB.transform);
				}else{
					transform.SetParent(null);
				}
			}
			
			if (isLookAt && !isOrbiting){
				if (RobotManager.I.unfrozenRobots.Count > 0)
				{
					
					Robot r = RobotManager.I.unfrozenRobots[0];
					transform.LookAt(r.FindVisualCenter())	;
				}
				
				
			}
			
			
			if (isOrbiting){
				
				if (RobotManager.I.unfrozenRobots.Count > 0)
				{
				
				Robot r = RobotManager.I.unfrozenRobots[0];
					
				Vector3 lookatpoint = r.FindVisualCenter();
					
					
					// orbitSpeed is in degrees per second around world up.
					transform.RotateAround(lookatpoint, 
							Vector3.up, orbitSpeed * Time.deltaTime);

					var dis = transform.position - lookatpoint;
					// The target can move between frames and change the radius. MoveTowards pulls
					// the camera back to orbitDistance at up to orbitLerp units per second, so 20
					// gives about 0.33 units per frame at 60 fps.
					Vector3 desiredPosition = dis.normalized * (orbitDistance ) + lookatpoint;
					
					
					transform.position = Vector3.MoveTowards(transform.position, desiredPosition, Time.deltaTime * orbitLerp);
					
					
					transform.LookAt(lookatpoint);
				}
				else{
					Transform p = PlayerManager.activePlayer.transform;
					Vector3 lookatpoint = p.position;
		
					transform.RotateAround(lookatpoint, 
							Vector3.up, orbitSpeed * Time.deltaTime);

					var dis = transform.position - lookatpoint;
					Vector3 desiredPosition = dis.normalized * (orbitDistance ) + lookatpoint;
					
					
					transform.position = Vector3.MoveTowards(transform.position, desiredPosition, Time.deltaTime * orbitLerp);
					
					
	
					transform.LookAt(p);
				}
				
			}
			
		}
	}
}
