/*
 * Moves the player on the XZ plane with capsule-cast collision, tracks the counter in front of it
 * and forwards interact input to that counter. As an IKitchenObjectParent it holds one kitchen
 * object reference at kitchenObjectHolder. Awake sets Instance and Start subscribes to the input
 * events. While a modal is open, Update stops walking, clears the selection and skips movement. A
 * change of selection raises OnSelectedCounterChanged, and taking a non-null object raises the
 * static OnPickedSomething.
 */
using UnityEngine;
using System;

public class Player : MonoBehaviour , IKitchenObjectParent
{
    public static Player Instance { get; private set; }

    public static event EventHandler OnPickedSomething;

    public event EventHandler<OnSelectedcounterChangedEventArgs> OnSelectedCounterChanged;

    public class OnSelectedcounterChangedEventArgs : EventArgs 
    {
        public BaseCounter selectedClearCounter;
    }



    [SerializeField] private float moveSpeed = 7f;
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private float playerRadius = .7f;
    [SerializeField] private float playerHeight = 2f;
    [SerializeField] private float interactionDistance = 2f;
    [SerializeField] private GameInput gameInput;

    [SerializeField] private Transform kitchenObjectHolder;

    private KitchenObject kitchenObject;
    private bool isWalking;
    /// <summary>
    /// Keeping the last nonzero direction lets the ray keep hitting the counter the player faces
    /// while standing still.
    /// </summary>
    private Vector3 lastInteractDirection; // Remembers last interaction direction
    private BaseCounter selectedCounter;


    private void Start()
    {
        gameInput.OnInteractAction += GameInput_OnInteractAction ;
        gameInput.OnInteractAlternativeAction += GameInput_OnInteractAlternativeAction ;
    }

    private void Awake()
    {

        if(Instance != null)
        {
            Debug.Log("This is an error, and should never hapend...");
        }
        // A second Player logs a message and then replaces Instance anyway, so the last one to
        // wake wins.
        Instance = this;
       
    }


    private void GameInput_OnInteractAction(object sender, EventArgs e)
    {
        if (GameplayModalPause.IsModalOpen)
        {
            return;
        }

        if (selectedCounter != null)
        {
            selectedCounter.Interact(this);
        }
    }

    private void GameInput_OnInteractAlternativeAction(object sender, EventArgs e)
    {
        if (GameplayModalPause.IsModalOpen)
        {
            return;
        }

        if (selectedCounter != null)
        {
            selectedCounter.InteractAlternative(this);
        }
    }

    private void Update()
    {
        if (GameplayModalPause.IsModalOpen)
        {
            isWalking = false;
            // The null selection raises OnSelectedCounterChanged on every frame the modal stays
            // open.
            SetSelectedCounter(null);
            return;
        }

        HandleMovement();
        HandleInteractions();

    }


    /// <summary>
    /// Handels all movement, an collision needed for the player
    /// </summary>
    private void HandleMovement()
    {
        Vector2 inputVector = gameInput.GetMovementVectorNormalized();

        Vector3 moveDir = new Vector3(inputVector.x, 0f, inputVector.y);

        // With moveSpeed 7 and a 0.02 s frame, the step is 0.14 units.
        float moveDistance = moveSpeed * Time.deltaTime;
        // The capsule runs from the pivot up to playerHeight with radius playerRadius. A hit
        // within one step blocks the move.
        bool canMove = !Physics.CapsuleCast(
            transform.position,
            transform.position + Vector3.up * playerHeight,
            playerRadius,
            moveDir,
            moveDistance);

        if (!canMove)
        {
            // Attempt only X movement
            Vector3 moveDirX = new Vector3(moveDir.x, 0, 0).normalized;
            // The x != 0 check skips casting along a zero vector. Sliding on one axis lets a
            // blocked diagonal such as (0.707, 0, 0.707) become (1, 0, 0) along a wall, at full
            // step length.
            canMove = (moveDir.x != 0) && !Physics.CapsuleCast(
                transform.position,
                transform.position + Vector3.up * playerHeight,
                playerRadius,
                moveDirX,
                moveDistance);

            if (canMove)
            {
                moveDir = moveDirX;
            }
            else
            {
                // Attempt only Z movement
                Vector3 moveDirZ = new Vector3(0, 0, moveDir.z).normalized;
                // The z axis is tried only after x fails, so x wins when both single axes are
                // free.
                canMove = (moveDir.z != 0) && !Physics.CapsuleCast(
                    transform.position,
                    transform.position + Vector3.up * playerHeight,
                    playerRadius,
                    moveDirZ,
                    moveDistance);

                if (canMove)
                {
                    moveDir = moveDirZ;
                }
            }
        }

        if (canMove)
        {
            transform.position += moveDistance * moveDir;
        }

        // moveDir keeps its original value when every cast is blocked, so pushing into a wall
        // still counts as walking.
        isWalking = moveDir != Vector3.zero;

        // Rotate player smoothly towards movement direction
        if (moveDir.sqrMagnitude > 0.0001f)
        {
            // Each frame turns rotationSpeed times deltaTime of the remaining angle; with 10 and
            // 0.02 s, that is 20 percent.
            transform.forward = Vector3.Slerp(transform.forward, moveDir, rotationSpeed * Time.deltaTime);
        }
    }


    /// <summary>
    /// Handels all the rays casting to interact with the objects
    /// </summary>
    private void HandleInteractions()
    {
        Vector2 inputVector = gameInput.GetMovementVectorNormalized();

        Vector3 moveDir = new Vector3(inputVector.x, 0f, inputVector.y);

        if (moveDir != Vector3.zero)
        {
            lastInteractDirection = moveDir;
        }

        // The ray starts at the pivot and reaches interactionDistance along the last input
        // direction.
        if (Physics.Raycast(transform.position, lastInteractDirection, out RaycastHit raycastHit, interactionDistance))
        {
            if (raycastHit.transform.TryGetComponent(out BaseCounter baseCounter))
            {
                // Has objects
                if (baseCounter != selectedCounter)
                {
                    SetSelectedCounter(baseCounter);
                }
            }
            else
            {
                SetSelectedCounter(null);
            }
        }
        else
        {
            SetSelectedCounter(null);
        }

    }

    /// <summary>
    /// Returns the walking state as a boolean
    /// </summary>
    public bool IsWalking()
    {
        return isWalking;
    }


    private void SetSelectedCounter(BaseCounter selectedCounter)
    {
        this.selectedCounter = selectedCounter;

        OnSelectedCounterChanged?.Invoke(this, new OnSelectedcounterChangedEventArgs
        {
            selectedClearCounter = selectedCounter
        });
    }

    public Transform GetKitchenObjectFollowTransform()
    {
        return kitchenObjectHolder;
    }

    public void SetKitchenObject(KitchenObject kitchenObject)
    {
        // Passing null clears the reference without raising OnPickedSomething, the same as
        // ClearKitchenObject.
        this.kitchenObject = kitchenObject;

        if(kitchenObject != null)
        {
            OnPickedSomething?.Invoke(this, EventArgs.Empty);
        }
    }

    public KitchenObject GetKitchenObject()
    {
        return kitchenObject;
    }

    public void ClearKitchenObject()
    {
        kitchenObject = null;
    }

    public bool HasKitchenObject()
    {
        return kitchenObject != null;
    }
}
