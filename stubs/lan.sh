#!/bin/sh
# Stand-in for the LAN between the PC and the MFP: two network namespaces of this machine joined
# by a veth pair. Nothing leaves the machine.
#   lan.sh up    makes pz-pc (10.231.0.1) and pz-mfp (10.231.0.2); in pz-pc this host's name
#                resolves to 10.231.0.1 (/etc/netns/pz-pc/hosts)
#   lan.sh down  removes them
# Run a program inside with: ip netns exec pz-pc <command>
PC=pz-pc MFP=pz-mfp
PC_ADDR=10.231.0.1 MFP_ADDR=10.231.0.2
case "$1" in
up)
    "$0" down 2>/dev/null
    set -e
    ip netns add $PC
    ip netns add $MFP
    ip link add pz-pc0 type veth peer name pz-mfp0
    ip link set pz-pc0 netns $PC
    ip link set pz-mfp0 netns $MFP
    ip -n $PC addr add $PC_ADDR/24 broadcast 10.231.0.255 dev pz-pc0
    ip -n $MFP addr add $MFP_ADDR/24 broadcast 10.231.0.255 dev pz-mfp0
    for ns in $PC $MFP; do
        ip -n $ns link set lo up
        ip -n $ns link set pz-${ns#pz-}0 up
    done
    ip -n $PC route add 255.255.255.255 dev pz-pc0 2>/dev/null || true
    mkdir -p /etc/netns/$PC /etc/netns/$MFP
    printf '127.0.0.1 localhost\n%s %s\n%s mfp\n' $PC_ADDR "$(hostname)" $MFP_ADDR > /etc/netns/$PC/hosts
    printf '127.0.0.1 localhost\n%s %s\n%s mfp\n' $PC_ADDR "$(hostname)" $MFP_ADDR > /etc/netns/$MFP/hosts
    ;;
down)
    ip netns del $PC 2>/dev/null
    ip netns del $MFP 2>/dev/null
    rm -rf /etc/netns/$PC /etc/netns/$MFP
    true
    ;;
*)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
