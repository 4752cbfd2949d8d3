namespace ItemPickupList;

// Screen anchor for the pickup list.
public enum ListPosition { TopLeft, TopCenter, TopRight, MiddleLeft, Center, MiddleRight, BottomLeft, BottomCenter, BottomRight }
