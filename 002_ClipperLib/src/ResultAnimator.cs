/*
 * When the play-result signal fires, ResultManager picks one of its serialized ResultAnimators at
 * random, leaves only that one's GameObject active, plays that animator's configured sound through
 * AudioManager and sets its Animator trigger. ResultManager subscribes to the signal in Awake and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;
using Zenject;

public class ResultAnimator : MonoBehaviour {
    [SerializeField] private Animator _animator;
    [SerializeField] private ParticleSystem _confettiParticles;
    [SerializeField] public GameEnums.Sounds _sound;
    [SerializeField] private string _triggerName = "trigger";

    public void Play() {
        if(_animator != null) {
            _animator.SetTrigger(_triggerName);
        }
    }

    private void PlayParticles() {
        if(_confettiParticles != null) {
            _confettiParticles.Play();
        }
    }
}

public class ResultManager : MonoBehaviour {
    [SerializeField] private ResultAnimator[] _animators;
    [Inject] private PlayResultSignal _playResultSignal;

    private void Awake() {
        _playResultSignal.Listen(Play);
    }

    private void OnDestroy() {
        _playResultSignal.Unlisten(Play);
    }

    private void Play() {
        if(_animators.Length > 0) {
            // The integer Random.Range excludes its upper bound, so with three animators the index
            // is 0, 1 or 2.
            ResultAnimator animator = _animators[Random.Range(0, _animators.Length)];
            if(animator != null) {
                foreach (ResultAnimator item in _animators) {
                    item.gameObject.SetActive(item == animator);
                }

                AudioManager.Instance.PlayOneShot(animator._sound);
                animator.Play();
            }
        }
    }
}
