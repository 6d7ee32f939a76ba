/*
 * Moves the camera to trail a player while forward movement is active, and switches which layers
 * it renders. Awake stores the starting position, and Start fetches the Animator.
 * StartMovingForward subscribes to the player's position updates. Each update then sets the
 * camera's position from the player's position, until StopMovingForward unsubscribes.
 */
using UnityEngine;

public class GameCameraController : MonoBehaviour
{
    private PlayerZYController _playerToFollow = null;
    private float _backwardOffset;
    private float _topOffset = 1.65f;
    /// <summary>
    /// The camera follows only 30% of the player's sideways offset.
    /// </summary>
    private float _cameraMovementRatio = 0.3f;

    public BallCollisionHandler collisionHandler;
    public AnimationClip CameraFadeInClip;
    public AnimationClip CameraFadeOutClip;
    public GameProgression progressionManager;
    public ScoreManager scoreManager;

    public Camera Camera = null;

    private Animator animator;
    private bool followYComponent = false;
    private bool followYComponentAtNextFrame = false;

    public LayerMask platformHiddenLayerMask;
    public LayerMask platformShownLayerMask;

    // Use this for initialization
    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    public Vector3 OriginalPosition
    {
        get;
        private set;
    }

    private void Awake()
    {
        OriginalPosition = transform.position;
    }

    public void HidePlatforms()
    {
        // Hiding and showing platforms only swaps the camera's culling mask, so the Camera field
        // must be assigned.
        Camera.cullingMask = platformHiddenLayerMask;
    }

    public void ShowPlatforms()
    {
        Camera.cullingMask = platformShownLayerMask;
    }

    public void StartMovingForward(PlayerZYController playerToFollow, float backwardOffset)
    {
        _backwardOffset = backwardOffset;
        _playerToFollow = playerToFollow;
        // Removing the handler before adding it keeps repeated calls from subscribing twice.
        playerToFollow.OnPlayerDidUpdatePositionDelegate -= OnPlayerMoveForward;
        playerToFollow.OnPlayerDidUpdatePositionDelegate += OnPlayerMoveForward;
    }

    public void StopMovingForward()
    {
        // This requires an earlier StartMovingForward call, since _playerToFollow starts out null.
        _playerToFollow.OnPlayerDidUpdatePositionDelegate -= OnPlayerMoveForward;
    }

    private void OnPlayerMoveForward(PlayerZYController playerToFollow)
    {
        Vector3 playerPosition = transform.position;
        Vector3 targetPlayerPosition = playerToFollow.gameObject.transform.position;
        // The camera stays a fixed distance behind the player on z.
        playerPosition.z = targetPlayerPosition.z - _backwardOffset;
        // Height is kept unless followYComponent is set, in which case the camera sits 1.65 above
        // the player.
        if (followYComponent)
        {
            playerPosition.y = targetPlayerPosition.y + _topOffset;
        }
        // For example, a player at x 2 puts the camera at x 0.6.
        playerPosition.x = targetPlayerPosition.x * _cameraMovementRatio;
        transform.position = playerPosition;
    }
}
