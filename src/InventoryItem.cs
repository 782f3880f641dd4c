/*
 * Shows one item in an inventory slot. init sets the empty-slot sprite and must run before affect,
 * reset or clear. affect fills the slot and makes it ready. A left tilt toggles selection by
 * swapping the material, and a right tilt releases control and shows the item.
 */
using UnityEngine;

public class InventoryItem : InteractionManager
{
  protected GameItems.Item i;
  private SpriteRenderer s;
  public Material selectedMaterial;
  public Material defaultMaterial;

  public AudioClip hover;
  public AudioClip activate;

  public void init()
  {
    this.s = GetComponent<SpriteRenderer>();
    s.sprite = APIGateway.UnityLoadSprite("Items/empty-slot");
    reset();
  }

  protected override void onAwake()
  {
    manager.setReady(false);
  }

  /// <summary>
  /// A null item leaves the slot as it was.
  /// </summary>
  public void affect(GameItems.Item i)
  {
    if (i == null)
    {
      return;
    }

    this.i = i;
    s.sprite = i.getSprite();
    setlabel(i.getName());

    // Without a manager yet, readiness is set after a short delay, reading the manager field at
    // that time.
    if (manager == null)
    {
      SceneUtils.instance.runIn(0.01f, () => { manager.setReady(true); });
    } else
    {
      manager.setReady(true);
    }
  }


  public override void onLeftTilt()
  {
    // Selection state is read from the item, so the toggle follows the item's own state at each
    // tilt.
    if (i.isSelected())
    {
      deselect();
    }
    else
    {
      select();
    }
  }

  public override void onRightTilt()
  {
    manager.forceRelease();
    AugmentedPlayerManager.showItem(i);
    APIGateway.sfxplay(activate);
  }

  private void select()
  {
    AugmentedPlayerManager.resetallitems();
    APIGateway.sfxplay(activate);
    s.material = selectedMaterial;
    i.select();
  }

  private void deselect()
  {
    i.unselect();
    APIGateway.sfxplay(activate);
    s.material = defaultMaterial;
  }

  public void reset()
  {
    s.material = defaultMaterial;
  }

  public void clear()
  {
    s.sprite = APIGateway.UnityLoadSprite("Items/empty-slot");
    reset();
    // clear may run before a manager exists, hence the check that affect does not make.
    if (manager)
    {
      manager.setReady(false);
    }
  }

  public override void onControl()
  {
    APIGateway.sfxplay(hover);
  }

  public override string getRightHint()
  {
    return "view";
  }

  public override string getLeftHint()
  {
    return i.isSelected() ? "Unselect" : "Select";
  }

  public void release()
  {
    this.manager.forceRelease();
  }

}
