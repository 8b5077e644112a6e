/*
 * A pooled sprite effect that pops in size and glides from a start point to a target, then
 * deactivates itself.
 */
using DG.Tweening;
using UnityEngine;

public class ServerDamageEffect : MonoBehaviour, IPoolable
{
    [SerializeField] private float _speed = 6;

    private SpriteRenderer _spriteRenderer;
    public bool IsActive { get; set; }

    private void Awake()
    {
        // ShowEffect relies on this cached renderer, so it must run after Awake.
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    public void ShowEffect(Sprite sprite, Vector2 initialPos, Vector2 targetPos, Vector2 scale)
    {
        IsActive = true;
        gameObject.SetActive(true);
        _spriteRenderer.sprite = sprite;
        transform.position = initialPos;
        transform.localScale = scale;

        DOTween.Sequence().Append(transform.DOScale(scale * 1.5f, 0.2f))
                          .Append(transform.DOScale(scale, 0.2f));
        // SetSpeedBased makes _speed units per second, so longer moves take longer. When the move
        // completes, IsActive is cleared.
        transform.DOBlendableMoveBy(targetPos - initialPos, _speed).SetEase(Ease.Linear).SetSpeedBased().OnComplete( () => 
        {
            gameObject.SetActive(false);
            IsActive = false;
        });
    }
}
