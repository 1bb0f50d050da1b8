/// <summary>
/// Road tile kinds; each name is a prefab under Resources/RoadTiles, loaded in this order.
/// </summary>
public enum RoadType
{
    st0, st1, s0, s1, s2, s20, c1, c4, cl2, cl3, cr2, cr3, l0, l1, l2a, l2b, l2c, l3, l4, r0, r1, r2a, r2b, r2c, r3, r4,
    sl3, sr3, nl4a, nl4b, nl4c, nr4a, nr4b, nr4c, u1, d1, bridgeUp, bridgeDown, jump, jumpHole, holeEnd, fi1, sf1, sfl, sfr,
    Loop1a, Loop1b, Loop1c
}
