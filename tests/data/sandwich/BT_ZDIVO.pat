*BT_ZDIVO, masonry
45, 0,0, 0,3
