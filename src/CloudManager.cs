/*
 * Fills the background with three layers of clouds scattered over a camera-sized area around the
 * world origin. Each cloud drifts horizontally at a random multiple of windSpeed. Near clouds are
 * the largest and fastest, far clouds the smallest and slowest. When a cloud's BackgroundCloud
 * reports that it left the view, it is moved to just past the camera's right edge.
 */
using UnityEngine;

public class CloudManager : MonoBehaviour
{
	public GameObject cloudPrefab;

	public Sprite[] nearCloudSprites;
	public Sprite[] midCloudSprites;
	public Sprite[] farCloudSprites;

	public int nearCloudCount = 5;
	public int midCloudCount = 10;
	public int farCloudCount = 15;
	
	public float windSpeed = -1f;
	
	public float cloudScale = 10f;
	
	void Start()
	{
		// These are the half-height and half-width of the orthographic view in world units. Spawn
		// points fall within them around the origin, not around the camera position.
		float camHeight = Camera.main.orthographicSize;
		float camWidth = camHeight * Camera.main.aspect;

		// Near clouds are built inline with the same steps as SpawnCloud, using scale and speed
		// factors from 0.8 to 1.2.
		for(int i = 0; i < nearCloudCount; i++)
		{
			Vector2 spawnPoint = new Vector2(Random.Range(-camWidth, camWidth), Random.Range(-camHeight, camHeight));
			GameObject cloudGO = (GameObject)GameObject.Instantiate(cloudPrefab, spawnPoint, Quaternion.identity);
			
			cloudGO.transform.SetParent(transform, true);
			cloudGO.transform.localScale = Vector3.one * cloudScale * Random.Range(0.8f, 1.2f);
			
			SpriteRenderer cloudRenderer = cloudGO.GetComponent<SpriteRenderer>();
			cloudRenderer.sprite = nearCloudSprites[Random.Range(0, nearCloudSprites.Length)];
			
			Rigidbody2D cloudRB = cloudGO.GetComponent<Rigidbody2D>();
			// With windSpeed -1, a factor of 1.1 gives -1.1 units per second, so the cloud moves
			// left, and recycled clouds re-enter from the right.
			cloudRB.velocity = new Vector2((Random.Range(0.8f, 1.2f) * windSpeed), 0f);

			cloudGO.GetComponent<BackgroundCloud>().SetParentCloudManager(this);
		}

		for(int i = 0; i < midCloudCount; i++)
		{
			Vector2 spawnPoint = new Vector2(Random.Range(-camWidth, camWidth), Random.Range(-camHeight, camHeight));
			SpawnCloud(spawnPoint, midCloudSprites, new Vector2(0.5f, 0.8f), new Vector2(0.3f, 0.6f));
		}

		for(int i = 0; i < farCloudCount; i++)
		{
			Vector2 spawnPoint = new Vector2(Random.Range(-camWidth, camWidth), Random.Range(-camHeight, camHeight));
			SpawnCloud(spawnPoint, farCloudSprites, new Vector2(0.2f, 0.5f), new Vector2(0.1f, 0.3f));
		}
	}
	
	
	void Update()
	{
	}
	
	
	private void SpawnCloud(Vector2 position, Sprite[] spriteChoices, Vector2 scaleRange, Vector2 speedRange)
	{
		GameObject cloudGO = (GameObject)GameObject.Instantiate(cloudPrefab, position, Quaternion.identity);
		
		cloudGO.transform.SetParent(transform, true);
		cloudGO.transform.localScale = Vector3.one * cloudScale * Random.Range(scaleRange.x, scaleRange.y);
		
		SpriteRenderer cloudRenderer = cloudGO.GetComponent<SpriteRenderer>();
		cloudRenderer.sprite = spriteChoices[Random.Range(0, spriteChoices.Length)];
		
		Rigidbody2D cloudRB = cloudGO.GetComponent<Rigidbody2D>();
		cloudRB.velocity = new Vector2((Random.Range(speedRange.x,  speedRange.y) * windSpeed), 0f);

		cloudGO.GetComponent<BackgroundCloud>().SetParentCloudManager(this);
	}
	
	
	public void OnCloudBecameInvisible(BackgroundCloud cloud)
	{
		Camera mainCam = Camera.main;
		
		if(mainCam != null && cloud != null)
		{
			Vector3 camPos = mainCam.transform.position;
			camPos.z = 0.0f;
			
			//move the cloud to the right side of the camera
			cloud.transform.position = camPos + new Vector3(mainCam.orthographicSize * mainCam.aspect + cloud.GetComponent<SpriteRenderer>().bounds.extents.x, Random.Range(-mainCam.orthographicSize, mainCam.orthographicSize), 0.0f);
		}
	}
}
