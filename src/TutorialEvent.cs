/*
 * Inspector-configured tutorial step holding a popup group, a list of event entities and an
 * optional object that SetObject shows or hides.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialEvent : MonoBehaviour
{
	[SerializeField] private PopupGroupType _popupGroup;
	[SerializeField] private List<EventEntity> _eventEntities;
	[SerializeField] private GameObject _objectActiveOnThisEvent;

	public PopupGroupType popupGroup
	{
		get { return _popupGroup; }
	}

	public List<EventEntity> eventEntities
	{
		get { return _eventEntities; }
	}

	/// <summary>
	/// Добавление дополнительных объектов в список, выполняемый текущим ивентом.
	/// </summary>
	public void AddEventEntity(EventEntity eventEntity)
	{
		// Appends to the serialized list, which the eventEntities getter exposes directly.
		_eventEntities.Add(eventEntity);
	}

	public void SetObject(bool enable)
	{
		// Nothing happens when no object is assigned.
		if (_objectActiveOnThisEvent)
			_objectActiveOnThisEvent.SetActive(enable);
	}
}
