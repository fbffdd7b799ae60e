*BT_EPS, EPS insulation
45, 0,0, 0,1.5
135, 0,0, 0,1.5, 1,-0.5
