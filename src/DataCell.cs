/*
 * A data cell that explodes when captured. If it is tied to a server, directly or through a
 * ServerCaptureGroup, it flies to that server as a star and deals one point of damage on arrival.
 * Otherwise it is captured and destroyed at once.
 */
using DG.Tweening;
using UnityEngine;

public class DataCell : BaseCell
{
	[Header("Data Cell Properties")]
	[SerializeField] 
	private ServerCell _correspondServer;
	[SerializeField] 
	private Sprite _star;
	public ServerCell CorrespondServer
	{
		get { return _correspondServer;}
		set { _correspondServer = value;}
	}
	
	public override void OnCapture()
	{
		if (IsCaptured)
			return;
		if (Container.Get<LevelController>().CurrentLevelData.LevelNumber == 1)
			Container.Get<TutorialController>().StartTutorialStage(SpecialTutorialStage.TapToActiveLaser);
		Container.Get<AudioController>().PlaySound(Random.Range(0, 4) < 2 ? SoundName.CellDestroyed_1 : SoundName.CellDestroyed_2);
		Container.Get<ExplosionController>().CreateExplosion(transform.position, GetComponent<CircleCollider2D>().radius);
		// The direct CorrespondServer takes precedence over the group's server.
		if (CorrespondServer != null || IsMemberOfGroup(typeof(ServerCaptureGroup)))
		{
			Vector3 targetPosition = CorrespondServer != null
				? CorrespondServer.transform.position
				: GetGroup<ServerCaptureGroup>()._serverToCapture.transform.position;
			transform.DOScale(transform.localScale * 1f, Utilites.GetTime(transform.position, targetPosition, 6f))
				.SetEase(Ease.Linear);
			transform.DOMove(targetPosition,
					Utilites.GetTime(transform.position, targetPosition, 6f))
				.SetEase(Ease.Linear)
				.OnStart(() =>
				{
					_spriteRenderer.sprite = _star;
					_spriteRenderer.sortingOrder = 3;
					_spriteRenderer.color = Color.white;
					_rigidbody2D.bodyType = RigidbodyType2D.Kinematic;
					GetComponent<CircleCollider2D>().enabled = false;
				}).OnComplete(() =>
				{
					Container.Get<AudioController>().PlaySound(SoundName.CellHitServer);
					if (CorrespondServer != null)
					{
						// A direct server that belongs to a group takes no hit here.
						if (CorrespondServer._controlledByGroup == null)
						{
							CorrespondServer.OnTakeDamage(1f);
						}
					}
					else
					{
						GetGroup<ServerCaptureGroup>()._serverToCapture.OnTakeDamage(1f);
					}
					// base.OnCapture runs only after arrival, just before the object is destroyed.
					base.OnCapture();
					Destroy(gameObject);
				});
		}
		else
		{
			base.OnCapture();
			Destroy(gameObject);
		}
	}
}
